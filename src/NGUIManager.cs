/*
 * IsMouseOverUI passes on NGUI's pointer flag; Find searches a GameObject's descendants by name.
 */
using UnityEngine;

public class NGUIManager
{
    public static bool IsMouseOverUI
    {
        get
        {
            return UICamera.isOverUI;
        }
    }

    /// <summary>
    /// The descendant of parent with that name, or null.
    /// </summary>
    public static GameObject Find(GameObject parent, string name)
    {
        if (parent == null)
        {
            return null;
        }
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            // Depth-first: a child's whole subtree is searched before its next sibling, and parent
            // itself is never matched.
            GameObject found = child.name == name ? child : Find(child, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }
}
