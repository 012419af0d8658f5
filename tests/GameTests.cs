using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in's state is static: the tests run one at a time, each on its own write path.
public class GameTests : IDisposable
{
    string dir = Directory.CreateTempSubdirectory().FullName;
    StringWriter log = new StringWriter();

    public GameTests()
    {
        Application.persistentDataPath = dir;
        Application.streamingAssetsPath = Path.Combine(dir, "streaming");
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Reset();
        Directory.Delete(dir, true);
    }

    void Reset()
    {
        foreach (GameObject g in Object.FindObjectsOfType<GameObject>()) Object.DestroyImmediate(g);
        SceneManager.LoadSceneAsync("StartScene");
        Host.Frame();
        ConfigManager.GetInstance().OnDestroy();
        GameMain.OnUpdate = null;
        GameMain.KeyCallBack = null;
        GameMain.OnRayCast = null;
        GameMain.appfocus_callback = null;
        foreach (string f in new[] { "scaleWidth", "scaleHeight" })
            typeof(GameMain).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Screen.currentResolution = new Resolution { width = 1280, height = 720 };
        UIInput.selection = null;
        UICamera.isOverUI = false;
        EventSystem.current.pointerOverGameObject = false;
    }

    string Out => File.Exists(Path.Combine(dir, "out")) ? File.ReadAllText(Path.Combine(dir, "out")) : "";

    // Boots the game as Unity does, with this main.lua (out(...) appends to Out), and runs four
    // frames: LoginScene, the intro, init and Lua.
    void Start(string lua = "", string config = null)
    {
        Directory.CreateDirectory(Path.Combine(dir, "luascripts"));
        File.WriteAllText(Path.Combine(dir, "luascripts/main.lua"), "function out(...) local f = io.open('" + dir
            + "/out', 'a') for _, v in ipairs({...}) do f:write(tostring(v), ';') end f:close() end\n" + lua);
        if (config != null) File.WriteAllText(Path.Combine(dir, "config.txt"), config);
        Host.Boot(typeof(GameMain).Assembly);
        Frames(4);
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Host.Frame();
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++)
        {
            Thread.Sleep(10);
            Host.Frame();
        }
        Assert.True(done());
    }

    static void Tap(float x, float y, float drag = 0)
    {
        Input.SetTouch(TouchPhase.Began, x, y);
        Host.Frame();
        Input.SetTouch(TouchPhase.Moved, x + drag, y);
        Host.Frame();
        Input.SetTouch(TouchPhase.Ended, x + drag, y);
        Host.Frame();
    }

    [Fact]
    public void Launch()
    {
        Application.internetReachability = NetworkReachability.NotReachable;
        Host.Boot(typeof(GameMain).Assembly);
        Assert.Equal(Lang.str0003, GameObject.Find("Box").GetComponent<Text>().text);
        GameObject.Find("OK").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(GameObject.Find("Box"));
        Assert.Null(GameObject.Find("_gameMain"));

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        GameObject.Find("Cancel").GetComponent<Button>().onClick.Invoke();
        Host.Boot(typeof(GameMain).Assembly);
        Assert.Null(GameObject.Find("Box"));
        GameObject main = Assert.Single(Object.FindObjectsOfType<GameObject>(), g => g.name == "_gameMain");
        Assert.NotNull(main.GetComponent<GameMain>());
        Assert.NotNull(main.GetComponent<ClickEffect>());
        Assert.NotNull(main.GetComponent<GameGps>());
        Frames(2);
        Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
        Assert.NotNull(GameObject.Find("_gameMain"));
    }

    [Fact]
    public void BackKeyReachesLua()
    {
        Start("GameMain.KeyCallBack = function(key) out(key) end");
        UIInput.selection = new GameObject("input").AddComponent<UIInput>();
        Input.SetKey(KeyCode.Escape, true);
        Host.Frame();
        Assert.Equal("", Out);
        UIInput.selection = null;
        Input.SetKey(KeyCode.Escape, true);
        Host.Frame();
        Assert.Equal("27;", Out);
    }

    [Fact]
    public void LoadResourceFromWritePathElseStreamingAssets()
    {
        Directory.CreateDirectory(Application.streamingAssetsPath);
        File.WriteAllText(Path.Combine(dir, "a.txt"), "written");
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "a.txt"), "shipped");
        File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "b.txt"), "shipped");
        Start("for _, f in ipairs({'a.txt', 'b.txt', 'c.txt'}) do GameMain.LoadResourceEx(f, function(url, www) out(url, www.text) end) end");
        Until(() => log.ToString().Contains("LoadResourceEx failed") && Out.Split(';').Length == 5);
        Assert.Contains("a.txt;written;", Out);
        Assert.Contains("b.txt;shipped;", Out);
        Assert.DoesNotContain("c.txt", Out);
    }

    [Fact]
    public void KeyQueriesForLua()
    {
        Start("GameMain.OnUpdate = function() out(KeyInput.GetKeyDown(27), KeyInput.GetKey(27), KeyInput.GetKeyUp(27)) end");
        Thread.Sleep(40);
        Input.SetKey(KeyCode.Escape, true);
        Host.Frame();
        Thread.Sleep(40);
        Input.SetKey(KeyCode.Escape, false);
        Host.Frame();
        Assert.Equal("true;true;false;false;false;true;", Out);
        Input.SetTouch(TouchPhase.Began, 3, 4);
        Assert.Equal(new float[] { 3, 4, 0 }, KeyInput.InputPos());
    }
}
