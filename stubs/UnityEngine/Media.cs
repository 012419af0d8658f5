// Stand-in for the Unity engine's scene manager, video player, UI and event system (not Unity itself):
// only the members the game calls.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "StartScene" };
        public static Scene GetActiveScene() => active;

        /// <summary>
        /// Completes on the next frame: every object not kept by DontDestroyOnLoad (nor under one) goes.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string name) => Host.Operation(() =>
        {
            foreach (GameObject g in GameObject.all.ToArray())
                if (g.transform.parent == null && !g.kept) g.Kill();
            active = new Scene { name = name };
        });
    }
}

namespace UnityEngine.Video
{
    public enum VideoAudioOutputMode { AudioSource }

    public class VideoClip : Object
    {
        public double length;
    }

    /// <summary>
    /// Raises started on its first frame and loopPointReached once the clip's length has passed.
    /// </summary>
    public class VideoPlayer : MonoBehaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler started, loopPointReached;
        public VideoClip clip;
        public bool isLooping, playOnAwake = true, waitForFirstFrame;
        public VideoAudioOutputMode audioOutputMode;
        public RenderTexture targetTexture;
        float startTime = -1;
        bool stopped;

        public void Stop() => stopped = true;

        void Update()
        {
            if (stopped || !playOnAwake || clip == null) return;
            if (startTime < 0)
            {
                startTime = Time.realtimeSinceStartup;
                started?.Invoke(this);
            }
            else if (Time.realtimeSinceStartup - startTime >= clip.length)
            {
                stopped = true;
                loopPointReached?.Invoke(this);
            }
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class RawImage : Behaviour
    {
        public Texture texture;
    }

    public class Text : Behaviour
    {
        public string text;
    }

    public class Button : Behaviour
    {
        public UnityEvent onClick = new UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        public static EventSystem current = new EventSystem();
        public bool pointerOverGameObject;
        public bool IsPointerOverGameObject() => pointerOverGameObject;
    }
}
