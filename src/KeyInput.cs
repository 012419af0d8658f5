using UnityEngine;
using SLua;

[CustomLuaClass]
public class KeyInput :MonoBehaviour{

    /// <summary>
    /// These three key queries always return false, whatever key is passed.
    /// </summary>
    public static bool GetKeyDown(int key)
    {
        return false;
    }

    public static bool GetKeyUp(int key)
    {
        return false;
    }

    public static bool GetKey(int key)
    {
        return false;
    }

    /// <summary>
    /// Screen pixel position; z is always zero.
    /// </summary>
    public static float[] InputPos()
    {
        float[] pos = new float[3];
        pos[0] = Input.mousePosition.x;
        pos[1] = Input.mousePosition.y;
        pos[2] = Input.mousePosition.z;
        return pos;
    }
}
