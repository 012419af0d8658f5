// Stand-in for the parts of NGUI that the game calls: the focused input, a texture widget, and whether
// the pointer is over NGUI (set by the device layer here).
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public static UIInput selection;
}

public class UITexture : MonoBehaviour
{
    public Texture mainTexture;
}

public static class UICamera
{
    public static bool isOverUI;
}
