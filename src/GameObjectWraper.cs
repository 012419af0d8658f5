using UnityEngine;
using SLua;

/// <summary>
/// A GameObject handed to Lua.
/// </summary>
[CustomLuaClass]
public class GameObjectWraper
{
    public GameObject go;

    public static GameObjectWraper GetWraper(GameObject go)
    {
        GameObjectWraper wraper = new GameObjectWraper();
        wraper.go = go;
        return wraper;
    }
}
