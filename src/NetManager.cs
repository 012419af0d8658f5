/*
 * GetInstance makes, on first call, one empty manager object kept across scene loads, then returns
 * it.
 */
using UnityEngine;

public class NetManager : MonoBehaviour
{
    private static NetManager inst = null;

    public static NetManager GetInstance()
    {
        if (inst == null)
        {
            GameObject go = new GameObject("NetManager");
            DontDestroyOnLoad(go);
            inst = go.AddComponent<NetManager>();
        }
        return inst;
    }
}
