// Stand-in for the channel (sign-in) SDK bridge: no SDK is on this machine, so its name is "null".
public static class SDKWraper
{
    public static string GetSDKName()
    {
        return "null";
    }

    public static void Init()
    {
        TDDebug.Log("SDKWraper.Init");
    }
}
