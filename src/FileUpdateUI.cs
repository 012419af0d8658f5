/*
 * The Instance getter builds the UI once on an object kept across scene loads, and adding the
 * component runs Awake, which makes a hidden raw image and a hidden box holding a text and two
 * buttons. ShowBox logs the text, puts it in the box and keeps the callback. Either button hides
 * the box and passes that callback true for OK or false for Cancel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start-up UI: the intro video's image and a message box with OK and Cancel buttons.
/// </summary>
public class FileUpdateUI : MonoBehaviour
{
    private static FileUpdateUI inst = null;
    public RawImage movieImage;
    private GameObject box;
    /// <summary>
    /// Holds only the latest ShowBox callback, so a second ShowBox before any click replaces the
    /// first.
    /// </summary>
    private Action<bool> boxCallback;

    public static FileUpdateUI Instance
    {
        get
        {
            if (inst == null)
            {
                GameObject go = new GameObject("FileUpdateUI");
                DontDestroyOnLoad(go);
                inst = go.AddComponent<FileUpdateUI>();
            }
            return inst;
        }
    }

    void Awake()
    {
        movieImage = gameObject.AddComponent<RawImage>();
        movieImage.enabled = false;
        box = new GameObject("Box");
        box.transform.SetParent(transform);
        box.AddComponent<Text>();
        AddButton("OK", true);
        AddButton("Cancel", false);
        box.SetActive(false);
    }

    void AddButton(string name, bool ok)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(box.transform);
        go.AddComponent<Button>().onClick.AddListener(() =>
        {
            box.SetActive(false);
            boxCallback(ok);
        });
    }

    public void ShowBox(string text, Action<bool> callback)
    {
        TDDebug.Log("[Box] " + text + " [OK] [Cancel]");
        box.GetComponent<Text>().text = text;
        boxCallback = callback;
        box.SetActive(true);
    }
}
