// Stand-in for the Unity engine's device, screen, math, physics, asset and WWW types (not Unity itself):
// only the members the game calls. The device state is plain static fields that the player and tests set;
// Resources loads the blank placeholders of Resources/; WWW is a real HTTP request or a file read.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.Video;

namespace UnityEngine;

public enum KeyCode { None = 0, Escape = 27 }
public enum TouchPhase { Began, Moved, Ended }
public enum LocationServiceStatus { Stopped, Running }
public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
public enum FullScreenMovieControlMode { CancelOnInput }
public enum FullScreenMovieScalingMode { Fill }
public enum RenderTextureFormat { ARGB32 }
public enum RenderTextureReadWrite { Default }

public struct Touch
{
    public TouchPhase phase;
    public Vector2 position;
}

public struct LocationInfo
{
    public float latitude, longitude;
}

public class LocationService
{
    public LocationServiceStatus status;
    public LocationInfo lastData;
    public void Start() => status = LocationServiceStatus.Running;
}

public static class Input
{
    public static Vector3 mousePosition;
    public static LocationService location = new LocationService();
    static bool mouseDown, mouseUp;
    static List<Touch> touches = new List<Touch>();
    static HashSet<KeyCode> down = new(), up = new(), held = new();

    public static int touchCount => touches.Count;
    public static Touch GetTouch(int index) => touches[index];
    /// <summary>
    /// The button index is ignored and one flag serves every mouse button, whereas Unity reports
    /// each button separately.
    /// </summary>
    public static bool GetMouseButtonDown(int button) => mouseDown;
    public static bool GetMouseButtonUp(int button) => mouseUp;
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetKeyUp(KeyCode key) => up.Contains(key);
    public static bool GetKey(KeyCode key) => held.Contains(key);

    /// <summary>
    /// Device layer: a touch of this frame, seen as the mouse too.
    /// </summary>
    public static void SetTouch(TouchPhase phase, float x, float y)
    {
        mousePosition = new Vector3(x, y, 0);
        touches.Add(new Touch { phase = phase, position = mousePosition });
        mouseDown |= phase == TouchPhase.Began;
        mouseUp |= phase == TouchPhase.Ended;
    }

    /// <summary>
    /// Device layer: a key pressed or released on this frame.
    /// </summary>
    public static void SetKey(KeyCode key, bool pressed)
    {
        (pressed ? down : up).Add(key);
        if (pressed) held.Add(key); else held.Remove(key);
    }

    internal static void Clear()
    {
        mouseDown = mouseUp = false;
        touches.Clear();
        down.Clear();
        up.Clear();
    }
}

public struct Resolution
{
    public int width, height;
}

public static class Screen
{
    public static Resolution currentResolution = new Resolution { width = 1280, height = 720 };
    public static int width = 1280, height = 720, sleepTimeout;
    public static void SetResolution(int w, int h, bool fullscreen) => (width, height) = (w, h);
}

public static class SleepTimeout
{
    public const int NeverSleep = -1;
}

public static class Application
{
    static string dataPath = "persistent";
    public static int targetFrameRate = -1;
    public static string streamingAssetsPath = Path.GetFullPath("StreamingAssets");
    public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    public static string persistentDataPath
    {
        // Unlike Unity, where this path is read-only, it can be set here. It defaults to a
        // persistent folder under the working directory and is created on each read.
        get => Directory.CreateDirectory(dataPath).FullName;
        set => dataPath = value;
    }
}

public static class Time
{
    static Stopwatch clock = Stopwatch.StartNew();
    public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public struct Vector2
{
    public float x, y;
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2 { x = v.x, y = v.y };
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
}

public struct Color
{
    public static Color black => new Color();
}

public static class Mathf
{
    public static int FloorToInt(float f) => (int)Math.Floor(f);
}

public static class Shader
{
    public static int globalMaximumLOD;
}

public static class Caching
{
    /// <summary>
    /// Deletes nothing and always returns true; Unity clears its asset bundle cache here.
    /// </summary>
    public static bool CleanCache() => true;
}

public static class Handheld
{
    public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
    {
        Debug.Log("PlayFullScreenMovie (no screen here): " + path);
    }
}

public struct Ray
{
    public Vector3 origin;
}

public struct RaycastHit
{
    public Vector3 point;
    public BoxCollider collider;
}

public class BoxCollider : Component
{
    public Vector3 center, size = new Vector3(1, 1, 1);
}

public class Camera : Behaviour
{
    public static Camera main => GameObject.all.Where(g => g.activeInHierarchy && g.tag == "MainCamera")
        .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

    /// <summary>
    /// Screen pixels map to world units; the ray runs along +z from the camera.
    /// </summary>
    public Ray ScreenPointToRay(Vector3 pos) => new Ray { origin = transform.position + new Vector3(pos.x, pos.y, 0) };
}

public static class Physics
{
    /// <summary>
    /// Only box colliders are tested, always along +z from the ray origin, and the hit lands on the
    /// nearest near face; Unity tests all colliders along the ray's own direction.
    /// </summary>
    public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
    {
        hit = default;
        Vector3 o = ray.origin;
        foreach (BoxCollider c in Object.FindObjectsOfType<BoxCollider>())
        {
            Vector3 min = c.transform.position + c.center - c.size * 0.5f, max = min + c.size;
            if (c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0 && min.z >= o.z && min.z - o.z <= maxDistance
                && o.x >= min.x && o.x <= max.x && o.y >= min.y && o.y <= max.y && (hit.collider == null || min.z < hit.point.z))
                hit = new RaycastHit { point = new Vector3(o.x, o.y, min.z), collider = c };
        }
        return hit.collider != null;
    }
}

public static class LayerMask
{
    static List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
    public static int NameToLayer(string name)
    {
        // An unknown name is added as a new layer and its index returned, where Unity returns -1.
        if (!layers.Contains(name)) layers.Add(name);
        return layers.IndexOf(name);
    }
    public static int GetMask(params string[] names) => names.Sum(n => 1 << NameToLayer(n));
}

public class Texture : Object { }
public class Texture2D : Texture { }
public class AudioSource : Behaviour { }

public class RenderTexture : Texture
{
    bool created;
    public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { }
    public bool IsCreated() => created;
    public bool Create() => created = true;
    public void Release() => created = false;
}

public class AssetBundle : Object
{
    /// <summary>
    /// Does nothing, unlike Unity, which unloads every loaded bundle.
    /// </summary>
    public static void UnloadAllAssetBundles(bool unloadAllObjects) { }
}

public static class Resources
{
    public static Object Load(string path)
    {
        string file = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), path + ".*").FirstOrDefault();
        // A video file gives a clip of length 0, which a video player here ends one frame after
        // starting; Unity loads the real clip.
        if (Path.GetExtension(file) == ".mp4") return new VideoClip { name = path };
        if (Path.GetExtension(file) != ".prefab") return null;
        GameObject prefab = new GameObject(path);
        GameObject.all.Remove(prefab);
        return prefab;
    }
    public static void UnloadAsset(Object asset) { }
    public static AsyncOperation UnloadUnusedAssets() => Host.Operation(null);
}

public class WWWForm
{
    internal List<KeyValuePair<string, string>> fields = new();
    public void AddField(string key, string value) => fields.Add(new(key, value));
}

public class WWW : CustomYieldInstruction, IDisposable
{
    Task task;
    public string error, text;

    public WWW(string url, WWWForm form = null)
    {
        task = Task.Run(async () =>
        {
            try
            {
                if (url.StartsWith("file://"))
                {
                    text = File.ReadAllText(url.Substring(7));
                }
                else
                {
                    using HttpClient client = new HttpClient();
                    HttpResponseMessage response = await (form == null ? client.GetAsync(url) : client.PostAsync(url, new FormUrlEncodedContent(form.fields)));
                    text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        });
    }
    public bool isDone => task.IsCompleted;
    public override bool keepWaiting => !isDone;
    /// <summary>
    /// Always a new empty texture, whatever was downloaded; Unity decodes the response into the
    /// texture.
    /// </summary>
    public Texture2D texture => new Texture2D();
    public void Dispose() { }
}
