/*
 * GetInstance creates the manager once on an object kept across scene loads, and adding it runs
 * Awake. Awake opens CLR access in NLua and loads this assembly before importing any type, so
 * import_type can find the types. A missing main script only logs a warning, and the Lua state is
 * disposed when the object is destroyed.
 */
using System;
using System.IO;
using UnityEngine;
using NLua;
using SLua;

/// <summary>
/// Runs the game's Lua: every [CustomLuaClass] type is a global of its name, then luascripts/main.lua
/// from the write path runs.
/// </summary>
public class LuaManager : MonoBehaviour
{
    private static LuaManager inst = null;
    private Lua lua;

    public static LuaManager GetInstance()
    {
        if (inst == null)
        {
            GameObject go = new GameObject("LuaManager");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<LuaManager>();
        }
        return inst;
    }

    void Awake()
    {
        lua = new Lua();
        lua.LoadCLRPackage();
        lua.DoString("luanet.load_assembly('" + GetType().Assembly.GetName().Name + "')");
        foreach (Type type in GetType().Assembly.GetTypes())
        {
            // Inheritance is not checked: a subclass of a marked type is bound only when it is
            // marked itself.
            if (type.IsDefined(typeof(CustomLuaClassAttribute), false))
            {
                lua.DoString(type.Name + " = luanet.import_type('" + type.FullName + "')");
            }
        }

        string main = Codes.FileUtil.GetWritePath("luascripts/main.lua");
        if (File.Exists(main))
        {
            lua.DoFile(main);
        }
        else
        {
            TDDebug.Warn("LuaManager: no lua script at " + main);
        }
    }

    void OnDestroy()
    {
        lua.Dispose();
    }
}
