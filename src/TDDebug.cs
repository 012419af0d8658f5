using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The game's logger.
/// </summary>
public class TDDebug
{
    private static TDDebug inst = null;

    public static TDDebug GetInstance()
    {
        if (inst == null)
        {
            inst = new TDDebug();
        }
        return inst;
    }

    public static void Log(string msg)
    {
        Debug.Log(msg);
    }

    public static void Warn(string msg)
    {
        Debug.LogWarning(msg);
    }

    public static void Error(string msg)
    {
        Debug.LogError(msg);
    }

    /// <summary>
    /// True when the UGUI event system has the pointer over a UI object.
    /// </summary>
    public static bool CheckUGuiRaycastObjects()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }
}
