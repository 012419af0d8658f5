/*
 * A lazily made single instance; Clear asks Unity to unload every asset bundle and the objects
 * loaded from them.
 */
using UnityEngine;

public class AssetBundleManage
{
    private static AssetBundleManage inst = null;

    public static AssetBundleManage GetInstance()
    {
        if (inst == null)
        {
            inst = new AssetBundleManage();
        }
        return inst;
    }

    public void Clear()
    {
        AssetBundle.UnloadAllAssetBundles(true);
    }
}
