// The host's part of the engine stand-in (Unity is not available here): the frame loop, the
// lifecycle messages called by reflection, coroutines, Invoke, deferred Destroy, scenes registered
// as builders, and a main-thread SynchronizationContext so that awaits resume in the frame loop.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static partial class Host
    {
        internal sealed class SceneData
        {
            public string Name;
            public int BuildIndex;
            public Action Build;
        }

        private sealed class State
        {
            public bool Awoken;
            public bool EnableDelivered;
            public bool Started;
        }

        private sealed class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public double Due;
            public float Repeat;
        }

        internal static readonly List<GameObject> AllGameObjects = new List<GameObject>();
        internal static readonly SceneData DontDestroyScene = new SceneData { Name = "DontDestroyOnLoad", BuildIndex = -1 };
        internal static readonly List<SceneData> Scenes = new List<SceneData>();
        internal static SceneData ActiveSceneData = new SceneData { Name = "", BuildIndex = -1 };

        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly Dictionary<Component, State> states = new Dictionary<Component, State>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        private static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        private static SceneData pendingLoad;
        private static int suspendDepth;
        private static MainThreadContext context = new MainThreadContext();

        /// <summary>Lines written through Debug.Log*, newest last.</summary>
        public static readonly List<string> Log = new List<string>();

        /// <summary>URLs given to Application.OpenURL.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>Echo Debug output to the console.</summary>
        public static bool EchoLog { get; set; } = true;

        /// <summary>Clears every object, scene and time value (a new run of the program).</summary>
        public static void Reset()
        {
            EndPreviousRun();
            AllGameObjects.Clear();
            Scenes.Clear();
            behaviours.Clear();
            states.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            Log.Clear();
            OpenedUrls.Clear();
            pendingLoad = null;
            suspendDepth = 0;
            QuitRequested = false;
            ActiveSceneData = new SceneData { Name = "", BuildIndex = -1 };
            Time.ResetClock();
            ResetPlayback();
            PlayerPrefs.Reload();
            context = new MainThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
        }

        /// <summary>Registers a scene by name; build indexes follow the order of registration.</summary>
        public static void RegisterScene(string name, Action build)
        {
            Scenes.Add(new SceneData { Name = name, BuildIndex = Scenes.Count, Build = build });
        }

        /// <summary>Loads the scene with build index 0 at once.</summary>
        public static void LoadFirstScene()
        {
            SynchronizationContext.SetSynchronizationContext(context);
            DoLoad(Scenes[0]);
        }

        internal static void RequestLoad(SceneData scene) => pendingLoad = scene;

        /// <summary>Creates a prefab: an object that is never active, from which Instantiate makes copies.</summary>
        public static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            go.isAsset = true;
            go.sceneHandle = null;
            return go;
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance(dt);
            AdvancePlayback();
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (Runs(mb))
                {
                    Call(mb, "Update");
                }
            }
            context.Pump();
            RunInvokes();
            RunCoroutines(false);
            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (Runs(mb))
                {
                    Call(mb, "LateUpdate");
                }
            }
            RunCoroutines(true);
            context.Pump();
            RunDestroys();
            if (pendingLoad != null)
            {
                SceneData scene = pendingLoad;
                pendingLoad = null;
                DoLoad(scene);
            }
        }

        /// <summary>Runs frames of dt seconds until the given time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 30f)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / dt - 1e-4));
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step(dt);
            }
        }

        /// <summary>Runs frames until the condition holds or the time runs out; tells whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f, float dt = 1f / 30f)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            double limit = Time.timeAsDouble + maxSeconds;
            while (!condition())
            {
                if (Time.timeAsDouble > limit && watch.Elapsed.TotalSeconds > maxSeconds)
                {
                    return false;
                }
                Step(dt);
                if (context.Idle && HasPendingIo)
                {
                    Thread.Sleep(1);
                }
            }
            return true;
        }

        /// <summary>Set while outside work (a web request, a task) is under way, so loops give it time.</summary>
        public static volatile int PendingIo;

        private static bool HasPendingIo => PendingIo > 0;

        private static bool Runs(MonoBehaviour mb) => !Object.IsNull(mb) && mb.isActiveAndEnabled && GetState(mb).Started;

        private static State GetState(Component c)
        {
            if (!states.TryGetValue(c, out State s))
            {
                s = new State();
                states[c] = s;
            }
            return s;
        }

        private static void DoLoad(SceneData scene)
        {
            foreach (GameObject go in AllGameObjects.ToList())
            {
                if (!Object.IsNull(go) && go.transform.parent == null && go.sceneHandle != null && go.sceneHandle != DontDestroyScene)
                {
                    DestroyNow(go);
                }
            }
            coroutines.RemoveAll(c => c.done);
            ActiveSceneData = scene;
            suspendDepth++;
            try
            {
                scene.Build?.Invoke();
            }
            finally
            {
                suspendDepth--;
            }
            foreach (GameObject go in AllGameObjects.ToList())
            {
                if (!Object.IsNull(go) && go.transform.parent == null && go.sceneHandle == scene)
                {
                    Activate(go);
                }
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
            }
            if (suspendDepth == 0 && c.gameObject.activeInHierarchy)
            {
                AwakeAndEnable(c);
            }
        }

        internal static IDisposable Suspend()
        {
            suspendDepth++;
            return new Resume();
        }

        private sealed class Resume : IDisposable
        {
            public void Dispose() => suspendDepth--;
        }

        /// <summary>Tells whether OnEnable has run (and OnDisable not since), as isActiveAndEnabled does.</summary>
        internal static bool EnableDelivered(Component c) => states.TryGetValue(c, out State s) && s.EnableDelivered;

        private static void AwakeAndEnable(Component c)
        {
            if (Object.IsNull(c) || c is Transform)
            {
                return;
            }
            State s = GetState(c);
            if (!s.Awoken)
            {
                s.Awoken = true;
                Call(c, "Awake");
            }
            if (!Object.IsNull(c) && (!(c is Behaviour b) || b.enabled) && !s.EnableDelivered && c.gameObject.activeInHierarchy)
            {
                s.EnableDelivered = true;
                Call(c, "OnEnable");
            }
        }

        private static void Disable(Component c)
        {
            if (states.TryGetValue(c, out State s) && s.EnableDelivered)
            {
                s.EnableDelivered = false;
                Call(c, "OnDisable");
            }
        }

        /// <summary>Awake and OnEnable for every active object of the hierarchy, parents first.</summary>
        internal static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.components.ToList())
            {
                AwakeAndEnable(c);
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                Disable(c);
                if (c is MonoBehaviour mb)
                {
                    StopAllCoroutines(mb);
                }
            }
            foreach (Transform child in go.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            if (suspendDepth > 0)
            {
                return;
            }
            if (active)
            {
                Activate(go);
            }
            else
            {
                Deactivate(go);
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            if (suspendDepth > 0 || !b.gameObject.activeInHierarchy)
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

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (Object.IsNull(mb) || !mb.isActiveAndEnabled)
                {
                    continue;
                }
                State s = GetState(mb);
                if (s.Awoken && s.EnableDelivered && !s.Started)
                {
                    s.Started = true;
                    Call(mb, "Start");
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methodCache.TryGetValue((type, name), out MethodInfo cached))
            {
                return cached;
            }
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1)
                    .OrderBy(m => m.GetParameters().Length)
                    .FirstOrDefault();
            }
            methodCache[(type, name)] = found;
            return found;
        }

        /// <summary>Calls a message method by name, as the engine does; an IEnumerator result from Start runs as a coroutine.</summary>
        internal static bool CallMessage(MonoBehaviour mb, string name, object arg)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            if (m == null)
            {
                return false;
            }
            try
            {
                object[] args = m.GetParameters().Length == 0 ? Array.Empty<object>() : new[] { arg };
                object result = m.Invoke(mb, args);
                // Only Start has an IEnumerator result run as a coroutine here; Unity also starts
                // a coroutine from other messages declared as IEnumerator, such as
                // OnCollisionEnter, while this stub discards their results.
                if (result is IEnumerator routine && name == "Start")
                {
                    StartCoroutine(mb, routine, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }

        /// <summary>A message to a script; the engine's own components hear only of enabling and disabling.</summary>
        private static void Call(Component c, string name)
        {
            if (c is MonoBehaviour mb)
            {
                CallMessage(mb, name, null);
            }
            else if (name == "OnEnable")
            {
                c.OnEngineEnable();
            }
            else if (name == "OnDisable")
            {
                c.OnEngineDisable();
            }
        }

        // ---------------------------------------------------------------- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null)
            {
                return null;
            }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.gameObject.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        private static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done)
                {
                    return;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0)
                    {
                        co.done = true;
                        return;
                    }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.wait = y;
                co.yieldedFrame = Time.frameCount;
                co.resumeAt = y is WaitForSeconds w ? Time.timeAsDouble + w.seconds : 0;
                return;
            }
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.wait;
            if (w is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || Time.frameCount <= co.yieldedFrame)
            {
                return false;
            }
            switch (w)
            {
                case WaitForSeconds _:
                    return Time.timeAsDouble >= co.resumeAt - 1e-6;
                case CustomYieldInstruction c:
                    return !c.keepWaiting;
                case AsyncOperation a:
                    return a.isDone;
                case Coroutine other:
                    return other.done;
                // A yielded Task here holds the coroutine until the task completes, whereas Unity
                // does not recognise a Task as a yield instruction and resumes the coroutine on
                // the next frame as for any other unknown value.
                case System.Threading.Tasks.Task t:
                    return t.IsCompleted;
                default:
                    return true;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToList())
            {
                if (!co.done && Ready(co, endOfFrame))
                {
                    Advance(co);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }

        /// <summary>Tells whether a coroutine is waiting on outside work, so that loops may give it time.</summary>
        public static bool WaitingOnIo => coroutines.Any(c => !c.done && c.wait is AsyncOperation a && !a.isDone);

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner)
            {
                routine.done = true;
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner && c.root == routine))
            {
                co.done = true;
            }
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner && c.methodName == methodName))
            {
                co.done = true;
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == owner))
            {
                co.done = true;
            }
        }

        // ---------------------------------------------------------------- Invoke

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { Owner = owner, Method = method, Due = Time.timeAsDouble + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.Owner == owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => invokes.Any(i => i.Owner == owner && (method == null || i.Method == method));

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.ToList())
            {
                if (!invokes.Contains(entry) || Time.timeAsDouble < entry.Due - 1e-6)
                {
                    continue;
                }
                if (Object.IsNull(entry.Owner))
                {
                    invokes.Remove(entry);
                    continue;
                }
                if (entry.Repeat > 0f)
                {
                    entry.Due += entry.Repeat;
                }
                else
                {
                    invokes.Remove(entry);
                }
                if (!CallMessage(entry.Owner, entry.Method, null))
                {
                    Debug.LogError("Trying to Invoke method: " + entry.Owner.GetType().Name + "." + entry.Method + " couldn't be called.");
                }
            }
        }

        // ---------------------------------------------------------------- Destroy

        internal static void ScheduleDestroy(Object obj, float t)
        {
            pendingDestroys.Add((obj, Time.timeAsDouble + t));
        }

        private static void RunDestroys()
        {
            foreach (var entry in pendingDestroys.ToList())
            {
                if (Time.timeAsDouble >= entry.due - 1e-6)
                {
                    pendingDestroys.Remove(entry);
                    if (!Object.IsNull(entry.obj))
                    {
                        DestroyNow(entry.obj);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    if (go.activeInHierarchy)
                    {
                        Deactivate(go);
                    }
                    DestroyTree(go);
                    go.transform.DetachFromParent();
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component c:
                    Disable(c);
                    DestroyComponent(c);
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    obj.OnDestroyedByEngine();
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToList())
            {
                DestroyComponent(c);
            }
            foreach (Transform child in go.transform)
            {
                DestroyTree(child.gameObject);
            }
            go.OnDestroyedByEngine();
            AllGameObjects.Remove(go);
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                invokes.RemoveAll(i => i.Owner == mb);
                if (states.TryGetValue(c, out State s) && s.Awoken)
                {
                    Call(mb, "OnDestroy");
                }
                behaviours.Remove(mb);
            }
            states.Remove(c);
            c.OnDestroyedByEngine();
        }

        /// <summary>Ends the program as Application.Quit does: OnApplicationQuit to every behaviour.</summary>
        internal static void Quit()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!Object.IsNull(mb))
                {
                    CallMessage(mb, "OnApplicationQuit", null);
                }
            }
            QuitRequested = true;
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public bool Idle => queue.IsEmpty;

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            /// <summary>
            /// Send runs the callback at once on whatever thread calls it, unlike Unity's
            /// main-thread context, which runs a Send from another thread on the main thread and
            /// blocks the caller until it finishes.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) => d(state);

            public override SynchronizationContext CreateCopy() => this;

            public void Pump()
            {
                int n = queue.Count;
                while (n-- > 0 && queue.TryDequeue(out var item))
                {
                    try
                    {
                        item.Item1(item.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
