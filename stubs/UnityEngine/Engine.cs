// Stand-in for the Unity engine (the player loop: lifecycle, coroutines, invokes, destroy, simulated time),
// written from the game's callers. EngineHost is the public entry for the host program and the tests.
using System;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static void RunFrame() => Engine.RunFrame();

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Engine.RunFrame();
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Engine.RunFrame();
            }
            return condition();
        }

        public static void RunSeconds(float seconds)
        {
            float end = Time.time + seconds;
            while (Time.time < end - 1e-4f) Engine.RunFrame();
        }

        public static void PressKey(KeyCode key) => Input.Press(key);

        public static void Quit() => Engine.Quit();

        public static void Reset() => Engine.Reset();

        public static int FrameCount => Time.frameCount;
    }

    internal sealed class MainThreadContext : System.Threading.SynchronizationContext
    {
        readonly System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)> posted =
            new System.Collections.Concurrent.ConcurrentQueue<(System.Threading.SendOrPostCallback, object)>();
        readonly int mainThread = System.Threading.Thread.CurrentThread.ManagedThreadId;

        // Installed on the thread that first runs the engine, unless that thread has a context already (a test runner's).
        internal static MainThreadContext Install()
        {
            if (Current != null) return null;
            var context = new MainThreadContext();
            SetSynchronizationContext(context);
            return context;
        }

        public override void Post(System.Threading.SendOrPostCallback d, object state) => posted.Enqueue((d, state));

        public override void Send(System.Threading.SendOrPostCallback d, object state)
        {
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == mainThread) { d(state); return; }
            using (var done = new System.Threading.ManualResetEventSlim())
            {
                Post(_ => { try { d(state); } finally { done.Set(); } }, null);
                done.Wait();
            }
        }

        internal void RunPosted()
        {
            int count = posted.Count;
            while (count-- > 0 && posted.TryDequeue(out var item))
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static class Engine
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, Coroutine, Operation }

        class InvokeEntry
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
            public float repeat;
        }

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly HashSet<MonoBehaviour> behaviours = new HashSet<MonoBehaviour>();
        // Behaviours switched on and not started yet; and, per loop method, the behaviours whose class has it.
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour>[] loopers = { new List<MonoBehaviour>(), new List<MonoBehaviour>(), new List<MonoBehaviour>() };
        static readonly Dictionary<Type, MethodInfo[]> loopMethods = new Dictionary<Type, MethodInfo[]>();
        const int FixedUpdate = 0, Update = 1, LateUpdate = 2;
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static bool atEndOfFrame;
        static bool focusSent;

        internal static event Action<float> Tick;

        // Unity's main-thread synchronization context: what other threads post to it runs on the main thread, in the
        // frame loop after Update.
        static readonly MainThreadContext mainContext = MainThreadContext.Install();

        internal static void Register(GameObject go) => objects.Add(go);

        // ---- lifecycle -------------------------------------------------------------------------------------

        static MethodInfo FindMethod(Type type, string name, Type[] args)
        {
            var key = (type, name, args.Length);
            if (methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                if (found != null) break;
            }
            methods[key] = found;
            return found;
        }

        static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, Type.EmptyTypes);
            return m == null ? null : Invoke(mb, m, null);
        }

        static void CallWithFlag(MonoBehaviour mb, string name, bool flag)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, new[] { typeof(bool) });
            if (m != null) Invoke(mb, m, new object[] { flag });
            else Call(mb, name);
        }

        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            Join(mb);
            if (!mb.go.activeInHierarchy) return;
            Awake(mb);
            if (mb.enabledFlag && !mb.enabledState && mb.go.activeInHierarchy && !mb.destroyed) Enable(mb);
        }

        // A component made by Instantiate: it joins the loop before its object is switched on.
        internal static void Adopt(Component c)
        {
            if (c is MonoBehaviour mb) Join(mb);
        }

        static void Join(MonoBehaviour mb)
        {
            behaviours.Add(mb);
            MethodInfo[] found = LoopMethods(mb.GetType());
            for (int i = 0; i < found.Length; i++)
                if (found[i] != null) loopers[i].Add(mb);
        }

        static MethodInfo[] LoopMethods(Type t)
        {
            if (!loopMethods.TryGetValue(t, out MethodInfo[] found))
                loopMethods[t] = found = new[] { FindMethod(t, "FixedUpdate", Type.EmptyTypes), FindMethod(t, "Update", Type.EmptyTypes), FindMethod(t, "LateUpdate", Type.EmptyTypes) };
            return found;
        }

        static void Awake(MonoBehaviour mb)
        {
            if (mb.awoken) return;
            mb.awoken = true;
            Call(mb, "Awake");
        }

        static void Enable(MonoBehaviour mb)
        {
            mb.enabledState = true;
            if (!mb.started) unstarted.Add(mb);
            Call(mb, "OnEnable");
        }

        static void Disable(MonoBehaviour mb)
        {
            mb.enabledState = false;
            Call(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.go == null || !mb.go.activeInHierarchy || mb.destroyed) return;
            if (mb.enabledFlag && !mb.enabledState) { Awake(mb); Enable(mb); }
            else if (!mb.enabledFlag && mb.enabledState) Disable(mb);
        }

        // The object and those of its descendants whose own flags are on (the part that turns on or off with it).
        static List<GameObject> Branch(GameObject root)
        {
            var list = new List<GameObject>();
            var stack = new Stack<Transform>();
            stack.Push(root.transform);
            while (stack.Count > 0)
            {
                Transform t = stack.Pop();
                if (t.go.destroyed || (t.go != root && !t.go.activeSelfFlag)) continue;
                list.Add(t.go);
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
            return list;
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            List<GameObject> branch = Branch(go);
            if (now)
            {
                foreach (GameObject g in branch)
                {
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                    {
                        if (mb.destroyed || !g.activeInHierarchy) continue;
                        Awake(mb);
                        if (mb.enabledFlag && !mb.enabledState && g.activeInHierarchy && !mb.destroyed) Enable(mb);
                    }
                }
            }
            else
            {
                foreach (GameObject g in branch)
                {
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                    {
                        StopAllCoroutines(mb);
                        if (mb.enabledState) Disable(mb);
                    }
                }
            }
        }

        // ---- frame -----------------------------------------------------------------------------------------

        internal static void RunFrame()
        {
            // Without a target frame rate, this stub steps a fixed 1/30 s per frame and runs
            // FixedUpdate exactly once per frame. In Unity the frame time is measured, and
            // FixedUpdate runs zero or more times per frame on its own fixed timestep.
            int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 30;
            WaitForBackgroundWork();
            Time.Advance(1f / rate);
            Input.BeginFrame();

            RunStarts();
            if (!focusSent)
            {
                focusSent = true;
                foreach (MonoBehaviour mb in Alive()) { CallWithFlag(mb, "OnApplicationPause", false); }
                foreach (MonoBehaviour mb in Alive()) { CallWithFlag(mb, "OnApplicationFocus", true); }
            }
            RunLoop(FixedUpdate);
            RunLoop(Update);
            mainContext?.RunPosted();
            RunInvokes();
            RunCoroutines(false);
            // AudioSource playback advances here by the frame's fixed delta, so audio time is tied
            // to the simulated frames. In Unity, audio plays on its own clock apart from the frame
            // loop.
            try { Tick?.Invoke(Time.deltaTime); }
            catch (Exception e) { Debug.LogException(e); }
            RunLoop(LateUpdate);
            atEndOfFrame = true;
            RunCoroutines(true);
            atEndOfFrame = false;
            RunDestroys();
        }

        // A Unity frame takes real time, so work that the game runs on other threads finishes within a few frames. The
        // simulated frames take almost none: each waits (up to 50 ms) while thread-pool work is running or queued.
        static void WaitForBackgroundWork()
        {
            ThreadPool.GetMaxThreads(out int maxWorkers, out _);
            int own = Thread.CurrentThread.IsThreadPoolThread ? 1 : 0;
            var waited = System.Diagnostics.Stopwatch.StartNew();
            while (waited.ElapsedMilliseconds < 50)
            {
                ThreadPool.GetAvailableThreads(out int available, out _);
                if (maxWorkers - available <= own && Pending() == 0) return;
                Thread.Sleep(1);
            }
        }

        // ThreadPool.PendingWorkItemCount: not in .NET Standard 2.0, there in the runtime that runs the game.
        static readonly Func<long> Pending = (Func<long>)typeof(ThreadPool).GetProperty("PendingWorkItemCount")?.GetGetMethod()
            .CreateDelegate(typeof(Func<long>)) ?? (() => 0);

        static IEnumerable<MonoBehaviour> Alive() =>
            behaviours.ToList().Where(mb => !mb.destroyed && mb.go != null && mb.go.activeInHierarchy && mb.enabledState);

        static void RunLoop(int which)
        {
            foreach (MonoBehaviour mb in loopers[which].ToArray())
                if (mb.started && !mb.destroyed && mb.enabledState && mb.go.activeInHierarchy)
                    Invoke(mb, LoopMethods(mb.GetType())[which], null);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 16; pass++)
            {
                var pending = unstarted.ToList();
                unstarted.Clear();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.started || mb.destroyed || !mb.enabledState || !mb.go.activeInHierarchy) continue;
                    mb.started = true;
                    if (Call(mb, "Start") is IEnumerator routine) mb.StartCoroutine(routine);
                }
            }
        }

        // ---- coroutines ------------------------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) Finish(c);
                    continue;
                }
                object y = top.Current;
                c.yieldFrame = Time.frameCount;
                c.yieldedAtEndOfFrame = atEndOfFrame;
                switch (y)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds w:
                        c.wait = Wait.Seconds;
                        c.resumeTime = Time.time + w.seconds;
                        return;
                    case WaitForEndOfFrame _:
                        c.wait = Wait.EndOfFrame;
                        return;
                    case Coroutine other:
                        if (other.done) continue;
                        c.wait = Wait.Coroutine;
                        c.waitCoroutine = other;
                        return;
                    case AsyncOperation op:
                        c.wait = Wait.Operation;
                        c.waitOperation = op;
                        return;
                    default:
                        c.wait = Wait.NextFrame;
                        return;
                }
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.done) return false;
            if (endOfFrame) return c.wait == Wait.EndOfFrame && (c.yieldFrame < Time.frameCount || !c.yieldedAtEndOfFrame);
            if (c.yieldFrame >= Time.frameCount) return false;
            switch (c.wait)
            {
                case Wait.NextFrame: return true;
                case Wait.Seconds: return Time.time >= c.resumeTime - 1e-5f;
                case Wait.Coroutine: return c.waitCoroutine.done;
                case Wait.Operation: return c.waitOperation.isDone;
                default: return false;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToList())
                if (Ready(c, endOfFrame)) Step(c);
            coroutines.RemoveAll(c => c.done);
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            c.stack.Clear();
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == owner && ReferenceEquals(c.root, routine)) Finish(c);
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null) Finish(routine);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
                if (ReferenceEquals(c.owner, owner)) Finish(c);
        }

        // ---- invoke ----------------------------------------------------------------------------------------

        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner) => invokes.RemoveAll(i => i.owner == owner);

        static void RunInvokes()
        {
            foreach (InvokeEntry entry in invokes.ToList())
            {
                if (entry.owner.destroyed) { invokes.Remove(entry); continue; }
                if (Time.time < entry.at - 1e-5f || !invokes.Contains(entry)) continue;
                if (entry.repeat > 0) entry.at += entry.repeat;
                else invokes.Remove(entry);
                MethodInfo m = FindMethod(entry.owner.GetType(), entry.method, Type.EmptyTypes);
                if (m == null) Debug.LogError("Trying to Invoke method: " + entry.owner.GetType().Name + "." + entry.method + " couldn't be called.");
                else Invoke(entry.owner, m, null);
            }
        }

        // ---- destroy and lookup ----------------------------------------------------------------------------

        internal static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyQueued) return;
            obj.destroyQueued = true;
            destroyQueue.Add(obj);
        }

        static void RunDestroys()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) HierarchyActiveChanged(go, true, false);
                List<GameObject> all = go.Subtree(true).ToList();
                foreach (GameObject g in all)
                    foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                        if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                go.transform.parentRef?.children.Remove(go.transform);
                go.transform.parentRef = null;
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.components) Forget(c);
                    g.destroyed = true;
                    objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
                if (c is MonoBehaviour mb)
                {
                    StopAllCoroutines(mb);
                    if (mb.enabledState) Disable(mb);
                    if (mb.awoken) Call(mb, "OnDestroy");
                }
                Forget(c);
                c.go?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        static void HierarchyActiveChanged(GameObject go, bool wasActive, bool _)
        {
            // Deactivation callbacks of a destroyed hierarchy, without touching its flags.
            foreach (GameObject g in Branch(go))
                foreach (MonoBehaviour mb in g.components.OfType<MonoBehaviour>().ToList())
                {
                    StopAllCoroutines(mb);
                    if (mb.enabledState) Disable(mb);
                }
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                behaviours.Remove(mb);
                MethodInfo[] found = LoopMethods(mb.GetType());
                for (int i = 0; i < found.Length; i++)
                    if (found[i] != null) loopers[i].Remove(mb);
                invokes.RemoveAll(i => i.owner == mb);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // This stub marks the root of any object it is given. Unity applies DontDestroyOnLoad
            // only to root objects, or to components on them, and logs a warning for any other
            // object.
            if (go != null) go.transform.root.go.dontDestroyOnLoad = true;
        }

        /// <summary>
        /// Only an exact object name matches in this stub. Unity's GameObject.Find also takes a
        /// hierarchy path, parent and child names joined by a slash.
        /// </summary>
        internal static GameObject Find(string name) =>
            objects.FirstOrDefault(g => !g.destroyed && g.name == name && g.activeInHierarchy);

        internal static IEnumerable<Object> FindObjectsOfType(Type type)
        {
            if (type == typeof(GameObject) || type == typeof(Object))
                return objects.Where(g => !g.destroyed && g.activeInHierarchy).ToList();
            return objects.Where(g => !g.destroyed && g.activeInHierarchy)
                .SelectMany(g => g.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)))
                .Cast<Object>().ToList();
        }

        // Scene change: every root object not marked DontDestroyOnLoad goes.
        internal static void UnloadScene()
        {
            foreach (GameObject g in objects.ToList())
                if (!g.destroyed && !g.isAsset && g.transform.parentRef == null && !g.dontDestroyOnLoad) Destroy(g);
        }

        // ---- host ------------------------------------------------------------------------------------------

        internal static void Quit()
        {
            // This stub only sends OnApplicationQuit: objects stay alive and frames can still run.
            // When Unity quits, it also disables and destroys the scene's objects, calling
            // OnDisable and OnDestroy.
            foreach (MonoBehaviour mb in behaviours.ToList())
                if (!mb.destroyed && mb.awoken) Call(mb, "OnApplicationQuit");
        }

        internal static void Reset()
        {
            foreach (GameObject g in objects.ToList())
                if (!g.destroyed && g.transform.parentRef == null) DestroyNow(g);
            foreach (GameObject g in objects) g.destroyed = true;
            objects.Clear();
            behaviours.Clear();
            unstarted.Clear();
            foreach (List<MonoBehaviour> list in loopers) list.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            focusSent = false;
            Tick = null;
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            Application.targetFrameRate = -1;
            Debug.unityLogger.filterLogType = LogType.Log;
            PlayerPrefs.Reload();
        }
    }
}
