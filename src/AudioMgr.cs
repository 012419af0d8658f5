/*
 * Initialize makes, once, an object kept across scene loads that holds the shared audio source.
 */
using UnityEngine;

public class AudioMgr
{
    private static AudioSource source = null;

    public static void Initialize()
    {
        if (source == null)
        {
            GameObject go = new GameObject("AudioMgr");
            Object.DontDestroyOnLoad(go);
            source = go.AddComponent<AudioSource>();
        }
    }
}
