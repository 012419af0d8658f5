// Stand-in for the Unity engine's object model and frame loop (not Unity itself): only what the game
// calls, with Unity's observable semantics (fake null after Destroy, deferred Destroy, coroutines,
// Invoke, scene loads that keep DontDestroyOnLoad objects). Host does the part of Unity's player.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    static bool Dead(Object o) => (object)o == null || o.destroyed;
    public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !Dead(o);

    /// <summary>
    /// Destroying a component only marks it dead. It stays in its object's component list, so
    /// GetComponent still returns it, comparing equal to null, and no OnDestroy is sent; Unity
    /// removes the component and sends OnDestroy.
    /// </summary>
    internal virtual void Kill() => destroyed = true;
    public static void Destroy(Object obj, float t = 0)
    {
        if (obj) Host.destroys.Add((obj, Time.realtimeSinceStartup + t));
    }
    public static void DestroyImmediate(Object obj)
    {
        if (obj) obj.Kill();
    }
    public static void DontDestroyOnLoad(Object obj) => ((obj as Component)?.gameObject ?? (GameObject)obj).kept = true;
    /// <summary>
    /// Creates an empty GameObject with the clone name and copies no components or children, unlike
    /// Unity, which copies the original's hierarchy.
    /// </summary>
    public static T Instantiate<T>(T original) where T : Object => (T)(Object)new GameObject(original.name + "(Clone)");
    public static T[] FindObjectsOfType<T>() => GameObject.all.SelectMany(g => g.components.Prepend<Object>(g)).OfType<T>().ToArray();
}

public class GameObject : Object
{
    internal static List<GameObject> all = new List<GameObject>();
    internal List<Component> components = new List<Component>();
    internal bool kept, active = true;
    public int layer;
    public string tag = "Untagged";
    public Transform transform;

    public GameObject(string name)
    {
        this.name = name;
        all.Add(this);
        transform = AddComponent<Transform>();
    }
    public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) => active = value;
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T { gameObject = this };
        components.Add(c);
        (c as MonoBehaviour)?.Send("Awake");
        return c;
    }
    public static GameObject Find(string name) => all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    internal override void Kill()
    {
        if (destroyed) return;
        destroyed = true;
        all.Remove(this);
        foreach (Transform child in transform.children.ToArray()) child.gameObject.Kill();
        foreach (Component c in components)
        {
            c.destroyed = true;
            (c as MonoBehaviour)?.Send("OnDestroy");
        }
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
}

public class Transform : Component
{
    internal Transform parent;
    internal List<Transform> children = new List<Transform>();
    public Vector3 position;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public void SetParent(Transform p)
    {
        parent?.children.Remove(this);
        parent = p;
        p?.children.Add(this);
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool hasStarted;

    internal void Send(string message, params object[] args)
    {
        try
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogError(e.InnerException);
        }
    }
    public void StartCoroutine(IEnumerator routine)
    {
        if (Host.Step(routine)) Host.routines.Add((this, routine, Host.frame));
    }
    public void Invoke(string methodName, float time) => Host.invokes.Add((this, methodName, Time.realtimeSinceStartup + time));
}

public class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
public class YieldInstruction { }
public class WaitForEndOfFrame : YieldInstruction { }
public abstract class CustomYieldInstruction
{
    public abstract bool keepWaiting { get; }
}
public class AsyncOperation : YieldInstruction
{
    public bool isDone;
    internal Action complete;
}

/// <summary>
/// The host's part: boots the game, runs frames, sends pause and quit.
/// </summary>
public static class Host
{
    internal static int frame;
    internal static List<(MonoBehaviour owner, IEnumerator routine, int frame)> routines = new();
    internal static List<(MonoBehaviour owner, string method, float time)> invokes = new();
    internal static List<(Object obj, float time)> destroys = new();
    internal static List<AsyncOperation> operations = new();

    static MonoBehaviour[] Live() => GameObject.all.Where(g => g.activeInHierarchy)
        .SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToArray();

    internal static AsyncOperation Operation(Action complete)
    {
        AsyncOperation op = new AsyncOperation { complete = complete };
        operations.Add(op);
        return op;
    }

    internal static bool Step(IEnumerator routine)
    {
        try
        {
            return routine.MoveNext();
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return false;
        }
    }

    public static void Boot(Assembly game)
    {
        foreach (MethodInfo m in game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)))
            if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
    }

    public static void Frame()
    {
        frame++;
        foreach (AsyncOperation op in operations.ToArray())
        {
            operations.Remove(op);
            op.complete?.Invoke();
            op.isDone = true;
        }
        foreach (MonoBehaviour b in Live().Where(b => !b.hasStarted))
        {
            b.hasStarted = true;
            if (b) b.Send("Start");
        }
        foreach (MonoBehaviour b in Live()) if (b) b.Send("Update");
        foreach (var r in routines.ToArray())
        {
            object wait = r.routine.Current;
            // Only pending operations and custom instructions hold a routine. Any other yield,
            // WaitForEndOfFrame included, resumes in the next frame's pass, whereas Unity resumes
            // WaitForEndOfFrame at the end of the same frame.
            if (r.frame == frame || (wait as AsyncOperation)?.isDone == false || (wait as CustomYieldInstruction)?.keepWaiting == true) continue;
            if (!r.owner || !Step(r.routine)) routines.Remove(r);
        }
        foreach (var i in invokes.Where(i => i.time <= Time.realtimeSinceStartup).ToArray())
        {
            invokes.Remove(i);
            if (i.owner) i.owner.Send(i.method);
        }
        foreach (MonoBehaviour b in Live()) if (b) b.Send("OnGUI");
        foreach (var d in destroys.Where(d => d.time <= Time.realtimeSinceStartup).ToArray())
        {
            destroys.Remove(d);
            d.obj.Kill();
        }
        Input.Clear();
    }

    public static void Pause(bool paused)
    {
        foreach (MonoBehaviour b in Live()) b.Send("OnApplicationPause", paused);
    }

    public static void Quit()
    {
        foreach (MonoBehaviour b in Live()) b.Send("OnApplicationQuit");
    }
}
