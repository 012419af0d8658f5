/*
 * Static input helpers for Lua that take key codes as plain integers and cast them to KeyCode, and
 * return the mouse position as a three-element float array.
 */
using UnityEngine;
using SLua;

[CustomLuaClass]
public class KeyInput :MonoBehaviour{

    public static bool GetKeyDown(int key)
    {
        return Input.GetKeyDown((KeyCode)key);
    }

    public static bool GetKeyUp(int key)
    {
        return Input.GetKeyUp((KeyCode)key);
    }

    public static bool GetKey(int key)
    {
        return Input.GetKey((KeyCode)key);
    }

    public static float[] InputPos()
    {
        float[] pos = new float[3];
        pos[0] = Input.mousePosition.x;
        pos[1] = Input.mousePosition.y;
        pos[2] = Input.mousePosition.z;
        return pos;
    }
}
