/*
 * Tests that boot GameMain inside a scripted engine host and check its behaviour through frames,
 * files, logs and callbacks. The constructor points the write path at a fresh temp directory and
 * captures console output. Dispose resets the shared static state and deletes that directory.
 * Start writes a main.lua whose out(...) appends to the file read back through Out. Host.Frame
 * advances one frame, and Frames, Until and Tap are built on it. Serve runs a local HTTP server
 * that shares answer, path and body with a background thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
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
    /// <summary>
    /// Each test instance gets its own directory, which Dispose deletes recursively.
    /// </summary>
    string dir = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// Receives all console output once the constructor redirects it, so tests can search logged
    /// text such as "LoadResourceEx failed" or "no lua script".
    /// </summary>
    StringWriter log = new StringWriter();
    HttpListener listener;
    /// <summary>
    /// The server thread replies with answer and writes path and body on each request. Because body
    /// starts empty, a check like body != "" detects the first post.
    /// </summary>
    string answer, path, body = "";

    public GameTests()
    {
        // These are set before any boot, so config.txt, lua scripts and downloads land in dir and
        // streaming assets under dir/streaming.
        Application.persistentDataPath = dir;
        Application.streamingAssetsPath = P("streaming");
        Console.SetOut(log);
    }

    public void Dispose()
    {
        // Reset runs first, so objects and the config singleton are torn down before their
        // directory disappears.
        Reset();
        listener?.Close();
        Directory.Delete(dir, true);
    }

    void Reset()
    {
        // Destroys every live object, including ones kept across scene loads. It then loads
        // StartScene and runs a frame so the load takes effect.
        foreach (GameObject g in Object.FindObjectsOfType<GameObject>()) Object.DestroyImmediate(g);
        SceneManager.LoadSceneAsync("StartScene");
        Host.Frame();
        ConfigManager.GetInstance().OnDestroy();
        // The Lua callbacks and the private cached scale fields are static and would otherwise
        // leak into the next test; DesignResolution relies on the zeroed scale after Reset.
        GameMain.OnUpdate = null;
        GameMain.KeyCallBack = null;
        foreach (string f in new[] { "scaleWidth", "scaleHeight" })
            typeof(GameMain).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
    }

    string P(string file) => Path.Combine(dir, file);

    /// <summary>
    /// Empty until the first out() call, because Lua creates the file on its first append.
    /// </summary>
    string Out => File.Exists(P("out")) ? File.ReadAllText(P("out")) : "";

    // Boots the game as Unity does, with this main.lua (out(...) appends to Out), and runs four
    // frames: LoginScene, the intro, init and Lua.
    void Start(string lua = "", string config = null, int frames = 4)
    {
        Directory.CreateDirectory(P("luascripts"));
        // Each argument is written through tostring and followed by ';', so out(1, true) appends
        // "1;true;".
        File.WriteAllText(P("luascripts/main.lua"), "function out(...) local f = io.open('" + dir
            + "/out', 'a') for _, v in ipairs({...}) do f:write(tostring(v), ';') end f:close() end\n" + lua);
        // A null config leaves config.txt untouched, while "" writes an empty file that
        // IntroBranches treats as a fresh config.
        if (config != null) File.WriteAllText(P("config.txt"), config);
        Host.Boot(typeof(GameMain).Assembly);
        Frames(frames);
    }

    // An HTTP server on this machine that answers `answer` (null: 404) and keeps the last path and body.
    string Serve()
    {
        // Port 0 makes the OS choose a free port, which is read back and released for HttpListener
        // to take.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        listener = new HttpListener();
        // "+" accepts any host name, and the returned URL uses 127.0.0.1.
        listener.Prefixes.Add("http://+:" + port + "/");
        listener.Start();
        // Handles requests one at a time and records path and body before replying. A null answer
        // gives a 404 with an empty body.
        Task.Run(() =>
        {
            while (true)
            {
                HttpListenerContext c = listener.GetContext();
                path = c.Request.Url.PathAndQuery;
                body = new StreamReader(c.Request.InputStream).ReadToEnd();
                c.Response.StatusCode = answer == null ? 404 : 200;
                c.Response.Close(Encoding.UTF8.GetBytes(answer ?? ""), false);
            }
        });
        return "http://127.0.0.1:" + port + "/";
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Host.Frame();
    }

    static void Until(Func<bool> done)
    {
        // Polls up to 500 times with 10 ms sleeps, about five seconds, running a frame each time
        // so asynchronous results get dispatched; the final assert fails if the condition never
        // held.
        for (int i = 0; i < 500 && !done(); i++)
        {
            Thread.Sleep(10);
            Host.Frame();
        }
        Assert.True(done());
    }

    static void Tap(float x, float y, float drag = 0)
    {
        // Began, Moved and Ended each get their own frame. A nonzero drag shifts the later phases,
        // and Tap(-40, 0, 40) yields no hit in TapOnWorldReachesOnRayCast.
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
        // When offline, boot shows the Lang.str0003 box, and OK leaves it up without creating
        // _gameMain.
        Application.internetReachability = NetworkReachability.NotReachable;
        Host.Boot(typeof(GameMain).Assembly);
        Assert.Equal(Lang.str0003, GameObject.Find("Box").GetComponent<Text>().text);
        GameObject.Find("OK").GetComponent<Button>().onClick.Invoke();
        Assert.NotNull(GameObject.Find("Box"));
        Assert.Null(GameObject.Find("_gameMain"));

        // After Cancel and a reboot online, no box remains and exactly one _gameMain carries all
        // three components.
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        GameObject.Find("Cancel").GetComponent<Button>().onClick.Invoke();
        Host.Boot(typeof(GameMain).Assembly);
        Assert.Null(GameObject.Find("Box"));
        GameObject main = Assert.Single(Object.FindObjectsOfType<GameObject>(), g => g.name == "_gameMain");
        Assert.NotNull(main.GetComponent<GameMain>());
        Assert.NotNull(main.GetComponent<ClickEffect>());
        Assert.NotNull(main.GetComponent<GameGps>());
    }

    [Fact]
    public void BackKeyReachesLua()
    {
        Start("GameMain.KeyCallBack = function(key) out(key) end");
        // While a UIInput holds the selection, Escape does not reach KeyCallBack. Once it is
        // cleared, the callback gets 27, the Escape key code.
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
        Directory.CreateDirectory(P("streaming"));
        File.WriteAllText(P("a.txt"), "written");
        File.WriteAllText(P("streaming/a.txt"), "shipped");
        File.WriteAllText(P("streaming/b.txt"), "shipped");
        // a.txt exists in both places and the write-path copy wins, b.txt exists only under
        // streaming, and c.txt is missing and only logs a failure. Two successes write four ';'
        // separators, hence the five split parts.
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
        // Sleeping 40 ms exceeds the 30 ms OnUpdate throttle, so both frames report. The press
        // frame gives down, held, not up, and the release frame gives not down, not held, up.
        Thread.Sleep(40);
        Input.SetKey(KeyCode.Escape, true);
        Host.Frame();
        Thread.Sleep(40);
        Input.SetKey(KeyCode.Escape, false);
        Host.Frame();
        Assert.Equal("true;true;false;false;false;true;", Out);
        Input.SetTouch(TouchPhase.Began, 3, 4);
        // InputPos returns the touch x and y with 0 as the third value.
        Assert.Equal(new float[] { 3, 4, 0 }, KeyInput.InputPos());
    }

    [Fact]
    public void IntroPlaysOncePerFreshConfig()
    {
        // After two frames the intro plays in LoginScene into a RenderTexture. Two more frames end
        // it, write IsPlayVideo as "0" and create LuaManager.
        Start(frames: 2);
        Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
        Assert.True(FileUpdateUI.Instance.movieImage.enabled);
        Assert.IsType<RenderTexture>(FileUpdateUI.Instance.movieImage.texture);
        Frames(2);
        Assert.False(FileUpdateUI.Instance.movieImage.enabled);
        Assert.Equal("0", ConfigManager.Instance.GetEx("IsPlayVideo"));
        Assert.NotNull(GameObject.Find("LuaManager"));
    }

    [Fact]
    public void IntroBranches()
    {
        // IsPlayVideo=0 skips the video, while 1 plays it and stays 1. An empty config plays it
        // too, and stretching the clip to 100 keeps it running until a tap skips it.
        Start(config: "IsPlayVideo=0", frames: 2);
        Assert.NotNull(GameObject.Find("LuaManager"));
        Assert.Empty(Object.FindObjectsOfType<VideoPlayer>());
        Reset();
        Start(config: "IsPlayVideo=1");
        Assert.NotNull(GameObject.Find("LuaManager"));
        Assert.NotEmpty(Object.FindObjectsOfType<VideoPlayer>());
        Assert.Equal("1", ConfigManager.Instance.GetEx("IsPlayVideo"));
        Reset();
        Start(config: "", frames: 2);
        Object.FindObjectsOfType<VideoPlayer>()[0].clip.length = 100;
        Frames(2);
        Assert.Null(GameObject.Find("LuaManager"));
        Tap(0, 0);
        Assert.NotNull(GameObject.Find("LuaManager"));
    }

    [Fact]
    public void InitStartsTheGameAndLua()
    {
        // Zeroed first, so the asserts show that init set 30 fps and NeverSleep.
        Application.targetFrameRate = Screen.sleepTimeout = 0;
        Start("out(GameMain.clientVersion, KeyInput.GetKey(27))");
        Assert.Equal(30, Application.targetFrameRate);
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        foreach (string name in new[] { "AudioMgr", "NetManager", "LuaManager" }) Assert.NotNull(GameObject.Find(name));
        Assert.Equal("0.1.9;false;", Out);
        Assert.Contains("sZipKey=201803011945", File.ReadAllText(P("config.txt")));
    }

    [Fact]
    public void ResourceVersionChangeWipesDownloads()
    {
        // Top-level files, assetbundles and luascripts are wiped when the config's sZipKey differs
        // from the client's, but other subdirectories survive. The matching key on the first boot
        // keeps everything.
        foreach (string f in new[] { "top.txt", "assetbundles/a", "luascripts/b", "other/keep" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(f)));
            File.WriteAllText(P(f), "");
        }
        Start(config: "IsPlayVideo=0\nsZipKey=201803011945");
        Assert.True(File.Exists(P("top.txt")) && File.Exists(P("luascripts/b")));
        Reset();
        // The wipe also deletes the main.lua that Start just wrote, so "no lua script" is logged,
        // yet LuaManager is still created and config.txt is rewritten to the client key alone.
        Start(config: "IsPlayVideo=0\nsZipKey=201701010000");
        Assert.False(File.Exists(P("top.txt")));
        Assert.False(Directory.Exists(P("assetbundles")) || Directory.Exists(P("luascripts")));
        Assert.True(File.Exists(P("other/keep")));
        Assert.Equal("sZipKey=201803011945", File.ReadAllText(P("config.txt")).Trim());
        Assert.Contains("no lua script", log.ToString());
        Assert.NotNull(GameObject.Find("LuaManager"));
    }

    [Fact]
    public void ShaderDetailAppliesOnChange()
    {
        // Setting TD_LOD writes globalMaximumLOD: 700 for HIGH, 100 for LOW and 150 for MIDDLE.
        // Setting LOW again is not a change, so the manual value 1 survives.
        GameMain.TD_LOD = ShaderLod.LEVEL_OF_DETAIL.HIGH;
        Assert.Equal(700, Shader.globalMaximumLOD);
        GameMain.TD_LOD = ShaderLod.LEVEL_OF_DETAIL.LOW;
        Assert.Equal(100, Shader.globalMaximumLOD);
        Shader.globalMaximumLOD = 1;
        GameMain.TD_LOD = ShaderLod.LEVEL_OF_DETAIL.LOW;
        Assert.Equal(1, Shader.globalMaximumLOD);
        GameMain.TD_LOD = ShaderLod.LEVEL_OF_DETAIL.MIDDLE;
        Assert.Equal(150, Shader.globalMaximumLOD);
    }

    [Fact]
    public void GcDropsCallsWhileUnloading()
    {
        // The second Gc in the same frame is dropped while the first is unloading. After two
        // frames the third runs, so the completion message is logged twice, counted as split parts
        // minus one.
        Start();
        GameMain.GetInstance().Gc();
        GameMain.GetInstance().Gc();
        Frames(2);
        GameMain.GetInstance().Gc();
        Frames(2);
        Assert.Equal(2, log.ToString().Split("垃圾回收完毕").Length - 1);
    }

    [Fact]
    public void CloseNoticeDestroysTheNotice()
    {
        // CloseNotice finds ugui_root/panel/Notice and removes only Notice. The check runs after a
        // frame because the destruction shows only then.
        GameObject root = new GameObject("ugui_root"), panel = new GameObject("panel"), notice = new GameObject("Notice");
        panel.transform.SetParent(root.transform);
        notice.transform.SetParent(panel.transform);
        GameMain.CloseNotice();
        Host.Frame();
        Assert.True(notice == null && panel != null);
    }

    [Fact]
    public void MovieCallbackRunsOnce()
    {
        Start();
        int calls = 0;
        // With 0, the callback does not fire in the first frame and fires exactly once within the
        // next three. With 0.01 and a 20 ms wait, the next frame fires it.
        GameMain.GetInstance().PlayMovie("intro", () => calls++, 0);
        Host.Frame();
        Assert.Equal(0, calls);
        Frames(3);
        Assert.Equal(1, calls);
        GameMain.GetInstance().PlayMovie("intro", () => calls++, 0.01f);
        Thread.Sleep(20);
        Host.Frame();
        Assert.Equal(2, calls);
    }

    [Fact]
    public void UpdateCallbackAtMostEvery30ms()
    {
        Start();
        int calls = 0;
        GameMain.OnUpdate = () => calls++;
        // Three back-to-back frames fall within 30 ms and call OnUpdate once. After a 40 ms sleep,
        // the next frame calls it again.
        Frames(3);
        Assert.Equal(1, calls);
        Thread.Sleep(40);
        Host.Frame();
        Assert.Equal(2, calls);
    }

    [Fact]
    public void TapOnWorldReachesOnRayCast()
    {
        Start();
        string hits = "";
        GameMain.OnUpdate = () => { };
        GameMain.OnRayCast = (wraper, x, y, z) => hits += wraper.go.name + " " + x + " " + y + " " + z + ";";
        new GameObject("camera") { tag = "MainCamera" }.AddComponent<Camera>();
        string[] layers = { "Battle", "Actor", "Water" };
        for (int i = 0; i < layers.Length; i++)
        {
            // Boxes sit at y 0, 10 and 20 with z 5 and are 1 deep, so hits land on the near face
            // at z 4.5. Water is never reported.
            GameObject box = new GameObject(layers[i]) { layer = LayerMask.NameToLayer(layers[i]) };
            box.AddComponent<BoxCollider>().size = new Vector3(100, 1, 1);
            box.transform.position = new Vector3(0, 10 * i, 5);
        }
        Tap(0, 0);
        Tap(0, 10);
        Tap(0, 20);
        // The dragged tap, a tap over a UGUI element and a tap while NGUI reports isOverUI give no
        // hits, leaving only Battle and Actor.
        Tap(-40, 0, 40);
        EventSystem.current.pointerOverGameObject = true;
        Tap(0, 0);
        EventSystem.current.pointerOverGameObject = false;
        UICamera.isOverUI = true;
        Tap(0, 0);
        UICamera.isOverUI = false;
        Assert.Equal("Battle 0 0 4.5;Actor 0 10 4.5;", hits);
    }

    [Fact]
    public void HttpGetTextCallsBack()
    {
        // The server starts before boot. The 404 reply reaches the error callback as text
        // beginning with the status code.
        string url = Serve(), text = null, error = null;
        Start();
        answer = "hello";
        GameMain.HttpGetTextCall(url + "a", t => text = t, e => error = e);
        Until(() => text != null);
        answer = null;
        GameMain.HttpGetTextCall(url + "b", t => text = t, e => error = e);
        Until(() => error != null);
        Assert.Equal("hello", text);
        Assert.StartsWith("404", error);
    }

    [Fact]
    public void HttpLogPostsTheFields()
    {
        string url = Serve();
        Start();
        // Field names and values are paired by index into a form post, with the space in "a b"
        // encoded as '+'.
        GameMain.GetInstance().SendHtppLog(url, new[] { "user", "msg" }, new[] { "7", "a b" });
        Until(() => body != "");
        Assert.Equal("user=7&msg=a+b", body);
    }

    [Fact]
    public void IOSCheckStateAsksTheServer()
    {
        // The default proxy sends every HttpClient request to the local server, so path records
        // the check_state.cfg request with its query.
        HttpClient.DefaultProxy = new WebProxy(Serve(), true);
        Start();
        // The check is true only while the reply equals clientVersion. A different version or a
        // 404 gives false.
        answer = GameMain.clientVersion;
        Assert.True(GameMain.GetInstance().IsIOSCheckState());
        Assert.StartsWith("/elts_dny/resources/ios/check_state.cfg?", path);
        answer = "0.2.0";
        Assert.False(GameMain.GetInstance().IsIOSCheckState());
        answer = null;
        Assert.False(GameMain.GetInstance().IsIOSCheckState());
    }

    [Fact]
    public void PauseAndResume()
    {
        Screen.currentResolution = new Resolution { width = 2560, height = 1440 };
        Start();
        string focus = "";
        GameMain.appfocus_callback = f => focus += f + ";";
        // Pausing reports focus False and resuming reports True. On resume, the zeroed width is
        // restored to the design width 1920 for a 2560x1440 screen.
        Host.Pause(true);
        Screen.width = 0;
        Host.Pause(false);
        Assert.Equal("False;True;", focus);
        Assert.Equal(1920, Screen.width);
    }

    [Fact]
    public void QuitSavesConfigAndDestroysAll()
    {
        Start();
        ConfigManager.Instance.SetEx("volume", "7");
        // Quit destroys every object and saves the config, so the value set before quitting is
        // still read back.
        Host.Quit();
        Host.Frame();
        Assert.Empty(Object.FindObjectsOfType<GameObject>());
        Assert.Equal("7", ConfigManager.Instance.GetEx("volume"));
    }

    [Fact]
    public void PhotoTextureLandsOnlyOnALiveObject()
    {
        Start();
        string file = P("photo.png");
        File.WriteAllText(file, "png");
        UITexture gone = new GameObject("gone").AddComponent<UITexture>(), kept = new GameObject("kept").AddComponent<UITexture>();
        // Loading is asynchronous. The texture aimed at an object destroyed before loading
        // finishes is dropped, and DestroyPhotoTexture clears the kept one, checked through
        // Unity's == null.
        GameMain.GetInstance().SetUITexture(new NGUIWraper { go = gone.gameObject }, file);
        Object.DestroyImmediate(gone.gameObject);
        GameMain.GetInstance().SetUITexture(new NGUIWraper { go = kept.gameObject }, file);
        Until(() => kept.mainTexture != null);
        Thread.Sleep(100);
        Host.Frame();
        Assert.Null(gone.mainTexture);
        GameMain.GetInstance().DestroyPhotoTexture();
        Assert.True(kept.mainTexture == null);
    }

    [Fact]
    public void ReStartRebuildsAllButDOTween()
    {
        // ReStart, triggered from the key callback, destroys everything except [DOTween] and
        // clears both callbacks in that frame. The next frame reruns main.lua, so "main" appears
        // twice and OnUpdate is set again.
        Start("out('main') GameMain.OnUpdate = function() end GameMain.KeyCallBack = function() GameMain.GetInstance():ReStart() end");
        GameObject tween = new GameObject("[DOTween]"), other = new GameObject("other");
        Input.SetKey(KeyCode.Escape, true);
        Host.Frame();
        Assert.True(tween != null && other == null);
        Assert.Null(GameMain.OnUpdate);
        Assert.Null(GameMain.KeyCallBack);
        Host.Frame();
        Assert.Equal("main;main;", Out);
        Assert.NotNull(GameMain.OnUpdate);
    }

    [Fact]
    public void DesignResolution()
    {
        Screen.currentResolution = new Resolution { width = 2560, height = 1440 };
        // For 2560x1440 the first call gives 1921x1080 and a second call 1920 wide. After Reset, a
        // 2400x1080 screen leaves the width of 5 unchanged.
        GameMain.setDesignContentScale();
        Assert.Equal((1921, 1080), (Screen.width, Screen.height));
        GameMain.setDesignContentScale();
        Assert.Equal(1920, Screen.width);
        Reset();
        Screen.currentResolution = new Resolution { width = 2400, height = 1080 };
        Screen.width = 5;
        GameMain.setDesignContentScale();
        Assert.Equal(5, Screen.width);
    }

    [Fact]
    public void KeptObjectSurvivesSceneLoad()
    {
        GameObject kept = new GameObject("kept"), dropped = new GameObject("dropped");
        // The component keeps its object through the scene load, while the plain object is
        // destroyed.
        kept.AddComponent<GameObjectDontDestroyOnLoad>();
        SceneManager.LoadSceneAsync("Battle");
        Host.Frame();
        Assert.True(kept != null && dropped == null);
    }
}
