/*
 * Any reachability except NotReachable, local network included, counts as reachable.
 */
using UnityEngine;

public class NetWraper
{
    public static bool IsInternetReachable()
    {
        return Application.internetReachability != NetworkReachability.NotReachable;
    }
}
