// Stand-in for the Unity engine, written from the project's calls: the player loop (EngineLoop,
// a stand-in-only driver that the host and the tests call), lifecycle messages found by name,
// Invoke timers, the destroy queue, and Time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
            public MethodInfo OnApplicationPause, OnApplicationQuit, OnApplicationFocus;
        }

        sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float time;
            public float repeatRate;
            public bool cancelled;
        }

        static readonly Dictionary<Type, Messages> messageCache = new Dictionary<Type, Messages>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        static int mainThreadId = Thread.CurrentThread.ManagedThreadId;

        // Length of one frame in seconds of game time (before Time.timeScale).
        public static float FrameDelta { get; set; } = 1f / 60f;

        // Set by Application.Quit.
        public static bool QuitRequested { get; private set; }

        public static event Action QuitRequestedEvent;

        internal static bool IsMainThread => Thread.CurrentThread.ManagedThreadId == mainThreadId;

        internal static bool InEndOfFrame { get; private set; }

        // Runs one frame: scene loads, Start, Update, coroutines, Invoke timers, tweens, LateUpdate,
        // end-of-frame coroutines, then the destroy queue.
        public static void Tick()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            // Every frame advances the clocks by the fixed FrameDelta, however long the frame took
            // on the wall clock, whereas Unity measures the real time each frame took.
            Time.Advance(FrameDelta);
            Debug.FlushThreadedMessages();
            Input.BeginFrame();
            SceneManager.ApplyPending();
            RunStarts();
            // No FixedUpdate step is run here, and Messages holds no FixedUpdate, whereas Unity
            // calls FixedUpdate in fixed steps of Time.fixedDeltaTime before Update.
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && !b.isDestroyed && b.isActiveAndEnabled && b.owner.IsLive)
                {
                    Call(b, GetMessages(b.GetType()).Update);
                }
            }
            Coroutines.RunPhase(false);
            UniRx.MainThreadScheduler.Instance.RunDue();
            RunInvokes();
            DG.Tweening.DOTween.Step();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.started && !b.isDestroyed && b.isActiveAndEnabled && b.owner.IsLive)
                {
                    Call(b, GetMessages(b.GetType()).LateUpdate);
                }
            }
            InEndOfFrame = true;
            try
            {
                Coroutines.RunPhase(true);
            }
            finally
            {
                InEndOfFrame = false;
            }
            RunDestroyQueue();
            objects.RemoveAll(o => o.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Tick();
            }
        }

        // Ticks until the condition holds (checked before each frame); false if maxFrames ran out first.
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Tick();
            }
            return condition();
        }

        // Destroys every object and clears scenes, coroutines, timers, tweens, time and input, for a clean start.
        public static void Reset()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isDestroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            foreach (ScriptableObject so in scriptableObjects.ToArray())
            {
                DestroyNow(so);
            }
            objects.Clear();
            behaviours.Clear();
            pendingStart.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            scriptableObjects.Clear();
            Coroutines.Clear();
            DG.Tweening.DOTween.ResetAll();
            UniRx.MainThreadScheduler.Instance.Clear();
            SceneManager.ResetScenes();
            Time.ResetClock();
            Input.ResetState();
            QuitRequested = false;
        }

        // Calls OnApplicationPause(paused) on every live script, as the player does when the app is paused or resumed.
        public static void SendApplicationPause(bool paused) => Broadcast(m => m.OnApplicationPause, paused);

        public static void SendApplicationFocus(bool focused) => Broadcast(m => m.OnApplicationFocus, focused);

        // Calls OnApplicationQuit on every live script, as the player does before it closes.
        public static void SendApplicationQuit() => Broadcast(m => m.OnApplicationQuit, null);

        internal static void RequestQuit()
        {
            QuitRequested = true;
            QuitRequestedEvent?.Invoke();
        }

        static void Broadcast(Func<Messages, MethodInfo> pick, object arg)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (!b.isDestroyed && b.owner.IsLive)
                {
                    MethodInfo m = pick(GetMessages(b.GetType()));
                    if (m != null)
                    {
                        Call(b, m, arg == null || m.GetParameters().Length == 0 ? null : new[] { arg });
                    }
                }
            }
        }

        static Messages GetMessages(Type type)
        {
            lock (messageCache)
            {
                if (!messageCache.TryGetValue(type, out Messages m))
                {
                    m = new Messages
                    {
                        Awake = FindMethod(type, "Awake", 0),
                        OnEnable = FindMethod(type, "OnEnable", 0),
                        Start = FindMethod(type, "Start", 0),
                        Update = FindMethod(type, "Update", 0),
                        LateUpdate = FindMethod(type, "LateUpdate", 0),
                        OnDisable = FindMethod(type, "OnDisable", 0),
                        OnDestroy = FindMethod(type, "OnDestroy", 0),
                        OnApplicationPause = FindMethod(type, "OnApplicationPause", 1) ?? FindMethod(type, "OnApplicationPause", 0),
                        OnApplicationQuit = FindMethod(type, "OnApplicationQuit", 0),
                        OnApplicationFocus = FindMethod(type, "OnApplicationFocus", 1) ?? FindMethod(type, "OnApplicationFocus", 0),
                    };
                    messageCache[type] = m;
                }
                return m;
            }
        }

        // A method by name, public or not, on the type or its bases (as the engine finds script messages).
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        internal static MethodInfo FindMessageMethod(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo noArgs = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && value != null && ps[0].ParameterType.IsInstanceOfType(value))
                    {
                        return m;
                    }
                    if (ps.Length == 1 && value == null && !ps[0].ParameterType.IsValueType)
                    {
                        return m;
                    }
                    if (ps.Length == 0)
                    {
                        noArgs = m;
                    }
                }
                if (noArgs != null)
                {
                    return noArgs;
                }
            }
            return null;
        }

        static object Call(Component c, MethodInfo m, object[] args = null)
        {
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(m.IsStatic ? null : c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, c);
                return null;
            }
        }

        internal static void RegisterObject(GameObject go)
        {
            objects.Add(go);
        }

        internal static void ScriptableObjectCreated(ScriptableObject so)
        {
            scriptableObjects.Add(so);
            MethodInfo awake = FindMethod(so.GetType(), "Awake", 0);
            MethodInfo onEnable = FindMethod(so.GetType(), "OnEnable", 0);
            foreach (MethodInfo m in new[] { awake, onEnable })
            {
                try
                {
                    m?.Invoke(so, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e, so);
                }
            }
        }

        // GameObjects of loaded scenes (DontDestroyOnLoad included), in creation order.
        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isDestroyed && go.sceneData != null && go.sceneData.loaded)
                {
                    yield return go;
                }
            }
        }

        // Objects for FindObjectOfType(s): components and GameObjects on active objects of loaded scenes.
        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in LiveObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                foreach (Component c in go.components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c.isDestroyed)
                    {
                        yield return c;
                    }
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
            {
                foreach (ScriptableObject so in scriptableObjects.ToArray())
                {
                    if (type.IsInstanceOfType(so) && !so.isDestroyed)
                    {
                        yield return so;
                    }
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            TrackComponent(c);
            if (c.owner.IsLive)
            {
                AwakeAndEnable(c);
            }
        }

        internal static void TrackComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                pendingStart.Add(mb);
            }
        }

        static void AwakeAndEnable(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                c.EngineAwake();
                Call(c, GetMessages(c.GetType()).Awake);
            }
            if (c is Behaviour b && b.enabled && !b.enableCalled && !b.isDestroyed && b.owner.IsLive)
            {
                b.enableCalled = true;
                b.EngineOnEnable();
                Call(b, GetMessages(b.GetType()).OnEnable);
            }
        }

        static void Disable(Component c)
        {
            if (c.enableCalled)
            {
                c.enableCalled = false;
                c.EngineOnDisable();
                Call(c, GetMessages(c.GetType()).OnDisable);
            }
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.owner == null || !b.owner.IsLive)
            {
                return;
            }
            if (b.enabled)
            {
                AwakeAndEnable(b);
            }
            else
            {
                Disable(b);
            }
        }

        // Each object of the tree with whether it runs now, before a change of activity or parent.
        internal static List<(GameObject, bool)> CaptureLive(GameObject root)
        {
            var list = new List<(GameObject, bool)>();
            foreach (GameObject go in root.Descendants(true))
            {
                list.Add((go, go.IsLive));
            }
            return list;
        }

        internal static void ApplyLiveChanges(List<(GameObject, bool)> before)
        {
            foreach ((GameObject go, bool wasLive) in before)
            {
                bool live = go.IsLive;
                if (live && !wasLive)
                {
                    Activate(go);
                }
                else if (!live && wasLive)
                {
                    Deactivate(go);
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!c.isDestroyed && go.IsLive)
                {
                    AwakeAndEnable(c);
                }
            }
        }

        static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                }
            }
        }

        internal static void MoveTreeToScene(GameObject root, SceneData scene)
        {
            foreach (GameObject go in root.Descendants(true))
            {
                if (go.sceneData == null && scene != null && !objects.Contains(go))
                {
                    objects.Add(go);
                }
                go.sceneData = scene;
            }
        }

        static void RunStarts()
        {
            if (pendingStart.Count == 0)
            {
                return;
            }
            MonoBehaviour[] batch = pendingStart.ToArray();
            foreach (MonoBehaviour b in batch)
            {
                if (b.isDestroyed)
                {
                    pendingStart.Remove(b);
                    continue;
                }
                if (b.started || !b.awoken || !b.isActiveAndEnabled || !b.owner.IsLive)
                {
                    continue;
                }
                b.started = true;
                pendingStart.Remove(b);
                MethodInfo start = GetMessages(b.GetType()).Start;
                object result = Call(b, start);
                if (result is System.Collections.IEnumerator routine && !b.isDestroyed)
                {
                    Coroutines.Start(b, routine, "Start");
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeatRate = repeatRate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
            {
                if (e.owner == owner && (method == null || e.method == method))
                {
                    e.cancelled = true;
                }
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            foreach (InvokeEntry e in invokes)
            {
                if (!e.cancelled && e.owner == owner && (method == null || e.method == method))
                {
                    return true;
                }
            }
            return false;
        }

        static void RunInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled || e.time > Time.time)
                {
                    continue;
                }
                if (Object.IsNull(e.owner))
                {
                    e.cancelled = true;
                    continue;
                }
                if (e.repeatRate > 0f)
                {
                    e.time += e.repeatRate;
                }
                else
                {
                    e.cancelled = true;
                }
                MethodInfo m = FindMethod(e.owner.GetType(), e.method, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
                    continue;
                }
                Call(e.owner, m);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            destroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        static void RunDestroyQueue()
        {
            if (destroyQueue.Count == 0)
            {
                return;
            }
            var due = new List<(Object, float)>();
            foreach ((Object obj, float time) entry in destroyQueue.ToArray())
            {
                if (entry.time <= Time.time)
                {
                    due.Add(entry);
                    destroyQueue.Remove(entry);
                }
            }
            foreach ((Object obj, float time) in due)
            {
                if (!Object.IsNull(obj))
                {
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyTree(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed: destroy the GameObject instead (" + t.name + ").");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    try
                    {
                        FindMethod(so.GetType(), "OnDisable", 0)?.Invoke(so, null);
                        FindMethod(so.GetType(), "OnDestroy", 0)?.Invoke(so, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException ?? e, so);
                    }
                    so.isDestroyed = true;
                    scriptableObjects.Remove(so);
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component c)
        {
            Disable(c);
            if (c.awoken)
            {
                c.EngineOnDestroy();
                Call(c, GetMessages(c.GetType()).OnDestroy);
            }
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                CancelInvoke(mb, null);
                pendingStart.Remove(mb);
            }
            c.owner.components.Remove(c);
            c.isDestroyed = true;
        }

        static void DestroyTree(GameObject root)
        {
            if (root.isDestroyed)
            {
                return;
            }
            var tree = new List<GameObject>(root.Descendants(true));
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    Disable(c);
                }
            }
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c.awoken && !c.isDestroyed)
                    {
                        c.awoken = false;
                        c.EngineOnDestroy();
                        Call(c, GetMessages(c.GetType()).OnDestroy);
                    }
                }
            }
            root.transform.SetParentInternal(null, false);
            foreach (GameObject go in tree)
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour mb)
                    {
                        Coroutines.StopAll(mb);
                        CancelInvoke(mb, null);
                        pendingStart.Remove(mb);
                    }
                    c.isDestroyed = true;
                }
                go.isDestroyed = true;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// The stopwatch starts when Time is first initialized, so realtimeSinceStartup counts from
        /// then rather than from application launch as in Unity.
        /// </summary>
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static float levelLoadTime;

        /// <summary>
        /// These clock values can be read from any thread in this stub, while Unity allows
        /// properties such as Time.time only on the main thread.
        /// </summary>
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Any value is accepted here, negative ones included, while Unity rejects a timeScale
        /// outside 0 to 100 with an error.
        /// </summary>
        public static float timeScale { get; set; } = 1f;
        /// <summary>
        /// fixedDeltaTime is only stored in this stub, and nothing reads it to pace physics or
        /// FixedUpdate as Unity does.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 0.02f;

        // Wall-clock seconds since the program started; safe on any thread.
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float frameDelta)
        {
            frameCount++;
            unscaledDeltaTime = frameDelta;
            unscaledTime += frameDelta;
            // deltaTime is FrameDelta times timeScale with no upper limit, while Unity also caps
            // it by Time.maximumDeltaTime.
            deltaTime = frameDelta * timeScale;
            time += deltaTime;
        }

        internal static void LevelLoaded() => levelLoadTime = time;

        internal static void ResetClock()
        {
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            frameCount = 0;
            levelLoadTime = 0f;
            timeScale = 1f;
        }
    }
}
