/*
 * Bootstraps the client. A runtime-initialize hook checks connectivity and builds one persistent
 * host object that carries this component plus click-effect and GPS components. Start then loads
 * the login scene, which leads to either an intro video or straight to OnInit. OnInit sets up the
 * SDK, audio, frame rate and screen scaling, and wipes downloaded resources when the stored
 * resource-pack key differs from the built-in one, before it creates the network and Lua managers.
 * Each frame, Update polls Escape, ends movies, throttles a Lua-set update callback and turns a
 * short tap into a physics raycast reported through a callback. Static helpers run WWW and HTTP
 * loads as coroutines on the single instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using SLua;

/// <summary>
/// GameMain.
/// </summary>
[CustomLuaClass]
public class GameMain : MonoBehaviour {
    /// <summary>
    /// Handler types for callers; GameMain invokes them from its frame loop, its video code and its
    /// WWW/HTTP coroutines.
    /// </summary>
    public delegate void CallBack();
    public delegate void KeydelegateCallBack(int key);
    public delegate void OnApplicationFocus(bool isfocus);
    public delegate void RayCallBack(GameObjectWraper wraper, float x, float y, float z);
    public delegate void MovieEndCallBack();
    public delegate void WWWLoadCallBack(string url, WWW www);
    public delegate void httpcallback(string data);
    //-----------------------------------------------
    public static string clientVersion = "0.1.9";//客户端程序版本
    public static string client_type = string.Empty;
    public static string client_appid = string.Empty;
    public static string client_id = "elts_dny";
	/// <summary>
	/// Config key holding the resource-pack version last seen on this device; OnInit compares its
	/// stored value with ZipKeyClient.
	/// </summary>
	private static string ZipKeyName = "sZipKey";
	/// <summary>
	/// Any change to this value makes the next OnInit delete the write-path files and the
	/// assetbundles and luascripts folders.
	/// </summary>
	private static string ZipKeyClient = "201803011945";//当前资源包版本号
    public static object downLock = new object();
    public static bool downFinish = false;
    /// <summary>
    /// Set once by main_logic; main_logic rebuilds the host only while this is null, and ReStart
    /// clears it to force a rebuild.
    /// </summary>
    private static GameObject main_go = null;
    /// <summary>
    /// Returned by GetInstance and used by the static coroutine helpers, so those need main_logic
    /// to have run first.
    /// </summary>
    private static GameMain inst = null;
    /// <summary>
    /// moviestart and movielength are the real-time start and the length in seconds of a PlayMovie
    /// movie; a length of zero turns off the timeout in Update.
    /// </summary>
    private static float moviestart = 0;
    private static float movielength = 0;
    private static bool isMainCity = true;
    public static bool ignoreUpdate = false;
    public static GameGps gamegps;

    //-----------------------------------------------
    static ShaderLod.LEVEL_OF_DETAIL lod = ShaderLod.LEVEL_OF_DETAIL.MIDDLE;
    /// <summary>
    /// Setting a new level also sets Shader.globalMaximumLOD (LOW 100, MIDDLE 150, HIGH 700);
    /// assigning the current level again does nothing, so the initial MIDDLE writes nothing until
    /// the level changes.
    /// </summary>
    public static ShaderLod.LEVEL_OF_DETAIL TD_LOD
    {
        get
        {
            return lod;
        }

        set
        {
            if (lod != value)
            {
                lod = value;
                switch (lod)
                {
                    case ShaderLod.LEVEL_OF_DETAIL.LOW:
                        Shader.globalMaximumLOD = 100;
                        break;
                    case ShaderLod.LEVEL_OF_DETAIL.MIDDLE:
                        Shader.globalMaximumLOD = 150;
                        break;
                    case ShaderLod.LEVEL_OF_DETAIL.HIGH:
                        Shader.globalMaximumLOD = 700;
                        break;
                    default:
                        TDDebug.Error("invalid lod value！");
                        break;
                }
            }

        }
    }
    //-----------------------------------------------
    static int targetfps = 30;
    /// <summary>
    /// Null until OnInit assigns it.
    /// </summary>
    public static string res_suffix;
    /// <summary>
    /// When true, OnInit applies targetfps (30) as Application.targetFrameRate.
    /// </summary>
    public static bool enable_limit_fps = true;

    //-----------------------------------------------
    static ClickEffect click_effect = null;

    /// <summary>
    /// Non-null while the intro video is active; ReleaseVideoRT nulls it, and Update and OnVideoEnd
    /// read null as meaning that no video is playing.
    /// </summary>
    private VideoPlayer vplayer;
    private GameObject videoCamera;
    private RenderTexture VideoRt;
    /// <summary>
    /// Makes Start run its scene check only once per component.
    /// </summary>
    private bool isStarted = false;
    /// <summary>
    /// Real time of the last _onUpdate call, used to throttle calls to intervals of more than 0.03
    /// s.
    /// </summary>
    float UpdateTime = 0;


    /// <summary>
    /// Tap state for Update: 0 means idle, 1 means a touch began, and 2 means the touch ended
    /// without moving more than 32 pixels on either axis.
    /// </summary>
    int MouseState = 0;
    Vector3 MousePos; //static
    public static GameMain.KeydelegateCallBack KeyCallBack;
    bool last_live = false;
    public static GameMain.OnApplicationFocus appfocus_callback;
    static GameMain.CallBack _onUpdate = null;
    static GameMain.RayCallBack _rayCallBack = null;
    static GameMain.MovieEndCallBack _movieEndCallBack = null;
    /// <summary>
    /// Texture loaded by LoadTexture; it is destroyed before each new SetUITexture load.
    /// </summary>
    private Texture photoTexture = null;

    public static GameMain GetInstance()
    {
        return inst;
    }

    /// <summary>
    /// scaleWidth and scaleHeight cache the target resolution that setDesignContentScale computes
    /// once; both stay 0 when the design width is not below the screen width.
    /// </summary>
    static int scaleWidth = 0;
    static int scaleHeight = 0;

    //-----------------------------------------------
    public void Gc()
    {
        // IsUnloadUnused works as a guard, so only one unload coroutine runs at a time and calls
        // made meanwhile are ignored.
        if (IsUnloadUnused)
        {
            IsUnloadUnused = false;
            StartCoroutine(asyncUnloadUnusedAssets());
        }
    }

    //-----------------------------------------------
    bool IsUnloadUnused = true;

    /// <summary>
    /// Waits for Unity's unused-asset unload to finish, then re-arms Gc and runs a managed garbage
    /// collection.
    /// </summary>
    IEnumerator asyncUnloadUnusedAssets()
    {
        AsyncOperation async = Resources.UnloadUnusedAssets();
        yield return async;
        if (async.isDone)
        {
            Debug.Log("垃圾回收完毕");
            IsUnloadUnused = true;
            System.GC.Collect();
        }
    }
    /// <summary>
    /// Finds the Notice child under the ugui_root object and destroys it.
    /// </summary>
    public static void CloseNotice()
    {
        GameObject go = GameObject.Find("ugui_root");
        GameObject objNotice = NGUIManager.Find(go, "Notice");
        Destroy(objNotice);
    }

    /// <summary>
    /// Builds the host only once; DontDestroyOnLoad keeps it and its components alive through the
    /// login scene load.
    /// </summary>
    static void main_logic()
    {
        if (main_go == null)
        {
            main_go = new GameObject("_gameMain");
            inst = main_go.AddComponent<GameMain>();

            click_effect = main_go.AddComponent<ClickEffect>();
            gamegps = main_go.AddComponent<GameGps>();

            DontDestroyOnLoad(main_go);

        }
    }
    //-----------------------------------------------
    [RuntimeInitializeOnLoadMethod]
    static void main()
    {
        TDDebug.GetInstance();
        // When offline, a message box is shown whose callback calls main again, so the check
        // repeats until the network is reachable.
        if (!NetWraper.IsInternetReachable())
        {
            FileUpdateUI.Instance.ShowBox(Lang.str0003,
            (bool ok) =>
            {
                main();
            }
            );
        }
        else
        {
            main_logic();
        }
    }

    /// <summary>
    /// check_video uses the login scene's UI, so it runs only after the async load is done.
    /// </summary>
    IEnumerator LoadLoginScene()
    {
        AsyncOperation op = SceneManager.LoadSceneAsync("LoginScene");
        yield return op;

        if (op.isDone)
        {
            check_video();
        }

    }

    /// <summary>
    /// Called by name through Invoke from OnVideoEnd; clearing vplayer also tells Update and
    /// OnVideoEnd that no video is active.
    /// </summary>
    public void ReleaseVideoRT()
    {
        if (VideoRt != null)
        {
            VideoRt.Release();
        }
        vplayer = null;
    }

    /// <summary>
    /// Runs on the natural end (loopPointReached) or when Update stops the video on a click; it
    /// detaches and releases the video output, records that the video was shown, and continues into
    /// OnInit.
    /// </summary>
    void OnVideoEnd(VideoPlayer source)
    {
        if (vplayer == null) return;//说明视频播放完被强制停止过
        if (FileUpdateUI.Instance != null)
            FileUpdateUI.Instance.movieImage.texture = null;
        vplayer.targetTexture = null;
        Invoke("ReleaseVideoRT", 0.1f);//延迟0.1秒释放视频渲染贴图，解决变粉色问题
        Resources.UnloadAsset(source.clip);
        Resources.UnloadUnusedAssets();
        FileUpdateUI.Instance.movieImage.enabled = false;

        // Writes "0" only when no value is stored, so later starts skip the video.
        if (ConfigManager.Instance.GetEx("IsPlayVideo") == null)
            ConfigManager.Instance.SetEx("IsPlayVideo", "0");
        OnInit();
    }

    /// <summary>
    /// Reuses a VideoCamera already in the scene or instantiates the prefab, and configures a
    /// VideoPlayer only when the camera lacks one, so an existing player keeps its own clip and
    /// settings.
    /// </summary>
    public void PlayVideo()//播放视频
    {
        videoCamera = GameObject.Find("VideoCamera");
        if (videoCamera == null)
        {
            videoCamera = Instantiate(Resources.Load("VideoCamera") as GameObject);
        }

        vplayer = videoCamera.GetComponent<VideoPlayer>();
        if (vplayer == null)
        {
            vplayer = videoCamera.AddComponent<VideoPlayer>();
            vplayer.clip = Resources.Load("vedio") as VideoClip;
            vplayer.isLooping = false;//循环播放
            vplayer.playOnAwake = true;//开启自动播放
            vplayer.waitForFirstFrame = true;//等待第一帧画面出来，防止绿屏
            vplayer.audioOutputMode = VideoAudioOutputMode.AudioSource;//音频输出到AudioSource
        }

        // A 720x1280 portrait target shared by the player and the UI movie image; ReleaseVideoRT
        // frees it after playback.
        VideoRt = new RenderTexture(720, 1280, 32, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);//渲染贴图
        if (!VideoRt.IsCreated())//贴图尚未创建
        {
            VideoRt.Create();//就创建之
        }

        FileUpdateUI.Instance.movieImage.enabled = true;
        FileUpdateUI.Instance.movieImage.texture = VideoRt;
        vplayer.targetTexture = VideoRt;
        // The update UI is shown only once playback has actually begun.
        vplayer.started += (VideoPlayer vp) =>
        {
            if(FileUpdateUI.Instance != null)
                FileUpdateUI.Instance.gameObject.SetActive(true);
        };

        // OnVideoEnd continues startup, so OnInit runs only after the video ends or is skipped.
        vplayer.loopPointReached += OnVideoEnd;
    }

    /// <summary>
    /// Plays the video when the key is absent or holds any value other than "0"; "0" goes straight
    /// to OnInit. Example: on the first run the value is null, so the video plays; OnVideoEnd then
    /// stores "0", so the next start calls OnInit directly.
    /// </summary>
    public void check_video()
    {
        var isplay = ConfigManager.Instance.GetEx("IsPlayVideo");
        if (isplay == null)
        {
            PlayVideo();
        }
        else
        {
             TDDebug.Log("IsPlayVideo: " + isplay);
             TDDebug.Log(isplay.CompareTo("0").ToString());
            if (isplay.CompareTo("0") == 0)
            {
                TDDebug.Log("excute OnInit");
                //进入游戏
                OnInit();
                return;
            }
            else
            {
                TDDebug.Log("play movie");
                PlayVideo();
                return;

            }
        }
    }

    /// <summary>
    /// If the active scene is already LoginScene the video check runs at once; otherwise the scene
    /// is loaded first.
    /// </summary>
    void Start()
    {
        if (isStarted) return;
        if (SceneManager.GetActiveScene().name.CompareTo("LoginScene") == 0)
        {
            check_video();
        }
        else
        {
            StartCoroutine(LoadLoginScene());
        }
        isStarted = true;
    }

    /// <summary>
    /// The resource-version check runs before NetManager and LuaManager are created, so they start
    /// after any stale assetbundles and luascripts folders are removed.
    /// </summary>
    void OnInit()
    {
        Caching.CleanCache();
        setDesignContentScale();
        //interal SDKWraper
        if (!String.Equals(SDKWraper.GetSDKName(), "null"))
        {
            SDKWraper.Init();
        }
        //audio init
        AudioMgr.Initialize();

        if (enable_limit_fps)
        {
            Application.targetFrameRate = targetfps;
        }
        //关掉屏幕自动休眠功能
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Fixed here whatever the platform is.
        res_suffix = ".and";

        string lastZipKey = ConfigManager.GetInstance().GetEx(ZipKeyName);

        // No stored key means a first install: the built-in key is stored and saved, and nothing
        // is deleted.
        if (lastZipKey == null)
        {
            TDDebug.Log("This is first setup！");
           
            ConfigManager.GetInstance().SetEx(ZipKeyName, ZipKeyClient);
            ConfigManager.GetInstance().Save();
        }
        else
        {
            // Any difference (an exact string compare, in either direction) deletes the top-level
            // files in the write path and the assetbundles and luascripts folders; other
            // subfolders are kept.
            if (string.Compare(ZipKeyClient, lastZipKey) != 0)
            {
                TDDebug.Log("version is upgrade, let us delete old resource in writepath");
                string wp = Codes.FileUtil.GetWritePath(string.Empty);

                // The config is shut down before the files in its folder may be deleted, then
                // re-initialized and saved with the new key.
                ConfigManager.GetInstance().OnDestroy();
  
                DirectoryInfo dir = new DirectoryInfo(wp);
                FileInfo[] fileArr = dir.GetFiles();
                for (int i = 0; i < fileArr.Length; i++)
                {
                    File.Delete(fileArr[i].FullName);
                }

                DirectoryInfo[] dirs = dir.GetDirectories();
                for(int i=0;i<dirs.Length; i++)
                {
                    if(dirs[i].Name.CompareTo("assetbundles") == 0 || dirs[i].Name.CompareTo("luascripts") == 0)
                    {
                        Directory.Delete(dirs[i].FullName,true);
                    }
                }
                ConfigManager.GetInstance().init();
                ConfigManager.GetInstance().SetEx(ZipKeyName, ZipKeyClient);
                ConfigManager.GetInstance().Save();
                TDDebug.Log("all file deleted!");
			}
        }
        //init net manager first
        NetManager.GetInstance();

        TDDebug.Log("Begin init LuaManager !");
        //init lua manager
        LuaManager.GetInstance();
    }

    /// <summary>
    /// Holds a single handler: assigning replaces any earlier one. Update calls it at most once per
    /// 0.03 s of real time.
    /// </summary>
    public static GameMain.CallBack OnUpdate
    {
        get
        {
            return _onUpdate;
        }
        set
        {
            _onUpdate = value;
        }
    }
    /// <summary>
    /// Receives the wrapper of the hit object and the hit point after a tap lands on the Battle or
    /// Actor layers.
    /// </summary>
    public static GameMain.RayCallBack OnRayCast
    {
        get
        {
            return _rayCallBack;
        }
        set
        {
            _rayCallBack = value;
        }
    }
    public static bool IsMainCity
    {
        get
        {
            return isMainCity;
        }
        set
        {
            isMainCity = value;
        }
    }
    /// <summary>
    /// Stores the end callback and a length in seconds; a nonzero time lets Update end the movie by
    /// timeout.
    /// </summary>
    public void PlayMovie(string video, GameMain.MovieEndCallBack cb, float time)
    {
        _movieEndCallBack = cb;
        movielength = time;
        StartCoroutine(PlayVideoCoroutine(video));
    }

    /// <summary>
    /// Appends ".mp4" to the name; after two end-of-frame waits, StopMovie clears the timing and
    /// fires the end callback.
    /// </summary>
    IEnumerator PlayVideoCoroutine(string video)
    {
        moviestart = Time.realtimeSinceStartup;
        video = video + ".mp4";
        Handheld.PlayFullScreenMovie(video, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.Fill);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        StopMovie();
    }

    /// <summary>
    /// Fires the end callback once and nulls it, so a second StopMovie call only resets the timer.
    /// </summary>
    public static void StopMovie()
    {
        moviestart = 0;
        movielength = 0;
        if (_movieEndCallBack != null)
        {
            _movieEndCallBack();
            _movieEndCallBack = null;
        }
    }


    /// <summary>
    /// Each frame runs in this order: the Escape key, the movie and video end check, the throttled
    /// update callback, then tap detection and the raycast.
    /// </summary>
    void Update()
    {
        KeyboardEvent();

        // Ends on the PlayMovie timeout, or on a left-click or tap release while the intro video
        // plays, which skips straight into OnVideoEnd.
        if ((movielength != 0 && Time.realtimeSinceStartup - moviestart >= movielength) || (Input.GetMouseButtonUp(0) && vplayer != null))
        {
            StopMovie();
            if (vplayer != null)
            {
                vplayer.Stop();
                OnVideoEnd(vplayer);
            }
        }

        // Tap handling runs only while an update callback is registered and a main camera exists.
        if (_onUpdate != null)
        {
            if (Time.realtimeSinceStartup - UpdateTime > 0.03f)
            {
                _onUpdate();
                UpdateTime = Time.realtimeSinceStartup;
            }

            if (Camera.main == null) { return; }

            if (Input.touchCount > 0)
            {
                // Tracks the most recent touch, at index touchCount - 1.
                if (Input.GetTouch(Input.touchCount - 1).phase == TouchPhase.Began)
                {
                    MouseState = 1;
                    MousePos = Input.GetTouch(Input.touchCount - 1).position;
                }
            }
            if (MouseState == 1 && Input.touchCount > 0)
            {
                if (Input.GetTouch(Input.touchCount - 1).phase == TouchPhase.Ended)
                {
                    MouseState = 2;
                }
            }
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(Input.touchCount - 1).phase == TouchPhase.Moved)
                {
                    float offsetX = MousePos.x - Input.GetTouch(Input.touchCount - 1).position.x;
                    float offsetY = MousePos.y - Input.GetTouch(Input.touchCount - 1).position.y;
                    // Moving more than 32 pixels from the start point on either axis cancels the
                    // tap; for example, a start at (100,100) and a current point of (140,110) give
                    // offsetX -40, so the state goes back to 0.
                    if (offsetX > 32 || offsetX < -32 || offsetY > 32 || offsetY < -32)
                    {
                        MouseState = 0;
                    }
                }
            }
            if (MouseState == 2)
            {
                // Taps on uGUI or NGUI elements belong to the UI and trigger no raycast.
                if (TDDebug.CheckUGuiRaycastObjects() || NGUIManager.IsMouseOverUI)
                {
                    MouseState = 0;
                    return;
                }
                if (Camera.main != null)
                {
                    // The ray starts from Input.mousePosition and reaches up to 10000 units,
                    // hitting only the Battle and Actor layers.
                    Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                    RaycastHit hit;
                    if (Physics.Raycast(ray, out hit, 10000, LayerMask.GetMask("Battle", "Actor")))
                    {
                        GameObject go = hit.collider.gameObject;
                        if (OnRayCast != null)
                        {
                            OnRayCast(GameObjectWraper.GetWraper(go), hit.point.x, hit.point.y, hit.point.z);
                        }
                    }
                }

                MouseState = 0;
            }
        }
    }

    /// <summary>
    /// Resets moviestart once the movie length has elapsed, apart from the check in Update.
    /// </summary>
    void OnGUI()
    {
        if (moviestart != 0)
        {
            if (Time.realtimeSinceStartup - moviestart >= movielength)
            {
                moviestart = 0;
            }
        }
    }

    /// <summary>
    /// Forwards only Escape, as its integer KeyCode value, to KeyCallBack.
    /// </summary>
    void KeyboardEvent()
    {
        if (UIInput.selection != null)//在输入框输入文字不监听esc回退事件
        {
            return;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (KeyCallBack != null)
                KeyCallBack((int)KeyCode.Escape);
        }
    }

    /// <summary>
    /// Resolves url to a WWW read path and calls cb with the original url and the finished WWW; on
    /// an error it writes only a log entry and does not call cb.
    /// </summary>
    public static void LoadResourceEx(string url, WWWLoadCallBack cb)
    {
        inst.StartCoroutine(WWWLoader(url, cb));
    }

    static IEnumerator WWWLoader(string url, WWWLoadCallBack cb)
    {
        TDDebug.Log("URL is:" + url);
        string readPath = Codes.FileUtil.GetWWWReadPath(url);
        WWW www = null;
        
        try
        {
            www = new WWW(readPath);
        }
        catch (Exception e)
        {
            TDDebug.Error("readPath:" + readPath + "exception:" + e);
        }
        yield return www;

        if (www.isDone)
        {
            if (www.error != null)
            {
                TDDebug.Error("GameMain LoadResourceEx failed:" + readPath + "\n(" + www.error + ")");
            }
            else
            {
                cb(url, www);
            }
        }
    }

    public static void HttpGetTextCall(string url, httpcallback completeCallback, httpcallback errorCallback, bool showupdate = true)
    {
        // Needs inst, which exists only after main_logic has run. Both callbacks are called
        // without null checks, so they must be non-null.
        inst.StartCoroutine(HttpGetText(url, completeCallback, errorCallback, showupdate));
    }

    /// <summary>
    /// On completion only one callback runs: errorCallback gets the error text, or completeCallback
    /// gets the response body.
    /// </summary>
    static IEnumerator HttpGetText(string url, httpcallback completeCallback, httpcallback errorCallback, bool showupdate = true)
    {
        TDDebug.Log("Http Send: " + url);
        WWW getData = new WWW(url);
        yield return getData;

        if (getData.error != null)
        {
            TDDebug.Warn("httpgettextCall error:" + getData.error);
            errorCallback(getData.error);
        }
        else
        {
            if (getData.isDone)
            {
                completeCallback(getData.text);
            }
        }
    }

    /// <summary>
    /// keys and values are paired by index and the loop runs over keys, so values must be at least
    /// as long. The POST result is not returned, and errors are only logged.
    /// </summary>
    public void SendHtppLog(string url, string[] keys, string[] values)
    {
        WWWForm form = new WWWForm();
        
        for(int i =0;i<keys.Length;++i)
        {
            form.AddField(keys[i], values[i]);
        }
        StartCoroutine(HttpLog(url,form));
    }

    IEnumerator HttpLog(string url, WWWForm form)
    {
        WWW postData = new WWW(url, form);
        yield return postData;

        if (postData.error != null)
        {
            TDDebug.Warn("HttpLog error:" + postData.error);
        }
    }


    /// <summary>
    /// A shared request that LoadSynchronization reuses, so repeated enumerations poll the same
    /// WWW; IsIOSCheckState resets it before each check.
    /// </summary>
    WWW synwww = null;
    /// <summary>
    /// Yields the shared request once per enumeration without waiting on it, so callers poll its
    /// state.
    /// </summary>
    public System.Collections.Generic.IEnumerable<WWW> LoadSynchronization(string url)
    {
        if (synwww == null)
            synwww = new WWW(url);

        yield return synwww;
    }

    /// <summary>
    /// Polls a config request on the main thread for up to 5 s and appends the current millisecond
    /// count so each URL differs. It returns true only when the body equals clientVersion exactly;
    /// a timeout, an error or a mismatch returns false.
    /// </summary>
    public bool IsIOSCheckState()
    {
        synwww = null;
        string url = "http://resources.example/" + GameMain.client_id + "/resources/ios/check_state.cfg?" + SystemTime.NowMillisecond.ToString();

        bool isDone = false;
        float time = Time.realtimeSinceStartup;
        while(!isDone)
        {
            foreach(var item in LoadSynchronization(url))
            {
                var duration = Time.realtimeSinceStartup - time;
                if(duration > 5)
                {
                    TDDebug.Warn("网络环境差，获取送审状态失败！！");
                    isDone= true;
                    item.Dispose();
                    return false;
                }
                if(item.error != null)
                {
                    return false;
                }
                isDone = item.isDone;
                if(isDone)
                {
                    TDDebug.Warn("当前送审版本号: " + item.text);
                    if (item.text != null && item.text == GameMain.clientVersion)
                        return true;
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Shuts down the config manager when the host is destroyed, which also happens during ReStart.
    /// </summary>
    void OnDestroy()
    {
        ConfigManager.GetInstance().OnDestroy();
    }

    /// <summary>
    /// Saves the config first, then destroys every GameObject and runs a garbage collection.
    /// </summary>
    void OnApplicationQuit()
    {
        ConfigManager.GetInstance().Save();
        GameObject[] gos = GameObject.FindObjectsOfType<GameObject>();
        for (int i = 0; i < gos.Length; ++i)
        {
            UnityEngine.Object.Destroy(gos[i]);
        }

        System.GC.Collect();
    }

    /// <summary>
    /// Picks a design size of 1280x720, or 1920x1080 when the screen height is 1080 or more,
    /// stretches it to the screen aspect, and uses it only when it is narrower than the screen.
    /// Example: on a 2560x1440 screen the design is 1920x1080, the aspects match, and the ratio is
    /// 0.75, so 1920x1080 is cached and applied as 1921x1080.
    /// </summary>
    public static void setDesignContentScale()
    {
        if (scaleWidth == 0 && scaleHeight == 0)
        {
            int curW = Screen.currentResolution.width;
            int curH = Screen.currentResolution.height;
            int desW = 1280;
            int desH = 720;

            if (curH >= 1080)
            {
                desW = 1920;
                desH = 1080;
            }
            float desRatio = (float)desW / desH;
            float curRatio = (float)curW / curH;
            // Widens or heightens the design size so its aspect matches the screen's.
            if (desRatio < curRatio)
                desW = Mathf.FloorToInt(desH * curRatio);
            else if (desRatio > curRatio)
                desH = Mathf.FloorToInt(desW / curRatio);

            // Screens at or below the design width keep their native resolution.
            float ratio = (float)desW / curW;
            if (ratio < 1.0f)
            {
                scaleWidth = desW;
                scaleHeight = desH;
            }
        }
        if (scaleWidth > 0 && scaleHeight > 0)
        {
            // Each call shifts the width by one (an even width goes up by one, an odd width goes
            // down by one), so repeated calls from OnApplicationPause alternate between two
            // widths, e.g. 1920, then 1921, then 1920.
            if ((scaleWidth % 2) == 0)
                scaleWidth = scaleWidth + 1;
            else
                scaleWidth = scaleWidth - 1;
            Screen.SetResolution(scaleWidth, scaleHeight, true);
        }
    }

    /// <summary>
    /// Pausing runs a garbage collection and resuming reapplies the resolution; either way
    /// appfocus_callback receives true when the app becomes active.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (paused)
            System.GC.Collect();
        else
            setDesignContentScale();

        if (appfocus_callback != null)
        {
            appfocus_callback(!paused);
        }
    }

    public void SetUITexture(NGUIWraper wraper, string file)
    {
        DestroyPhotoTexture();
        StartCoroutine(LoadTexture(wraper,"file:///" + file));
    }
    public void DestroyPhotoTexture()
    {
        if (photoTexture != null)
        {
            DestroyImmediate(photoTexture);
        }
        photoTexture = null;
    }
    /// <summary>
    /// Keeps the texture in photoTexture only if the target object still exists; a missing
    /// UITexture leaves it loaded but not shown.
    /// </summary>
    IEnumerator LoadTexture(NGUIWraper wraper,string file)
    {
        WWW www = new WWW(file);
        yield return www;
        if (www.isDone)
        {
            if (string.IsNullOrEmpty(www.error))
            {
                if (wraper.go != null)
                {

                    photoTexture = www.texture;
                    UITexture tex = wraper.go.GetComponent<UITexture>();
                    if (tex != null)
                    {
                        tex.mainTexture = photoTexture;
                    }
                }
            }
        }
    }

    /// <summary>
    /// This method and IsEditor both return false unconditionally.
    /// </summary>
    public static bool IsDebug()
    {
        return false;
    }

    public static bool IsEditor()
    {
        return false;
    }

    /// <summary>
    /// Clears the asset bundles and destroys every GameObject except the one named [DOTween],
    /// including this host. It then resets main_go and the Lua-facing callbacks and calls main,
    /// whose new host runs Start and the login flow again.
    /// </summary>
    public void ReStart()
    {
        //重置资源管理器
        AssetBundleManage.GetInstance().Clear();
        GameObject[] gos = GameObject.FindObjectsOfType<GameObject>();
        for (int i = 0; i < gos.Length; ++i)
        {
            if (gos[i].name.CompareTo("[DOTween]") != 0)
            {
                UnityEngine.Object.Destroy(gos[i]);
                gos[i] = null;
            }

        }
        main_go = null;
        OnUpdate = null;
        KeyCallBack = null;
        main();
    }
}
