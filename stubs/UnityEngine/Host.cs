// Stand-in for the Unity engine loop: scenes built by the host program, frames on a simulated
// clock, Awake/Start/Update, coroutines, Invoke and Destroy at the end of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives a simulated frame loop over all registered GameObjects. LoadScene destroys
    /// non-persistent roots, runs the scene's builder with Awake held back, then awakens the new
    /// roots. Each Frame moves the clock by a fixed Step rather than Unity's variable frame time,
    /// applies a queued tap, and calls Awake, Start and Update by reflection. It then fires due
    /// Invoke calls, resumes coroutines whose wait is met, and performs a requested scene load.
    /// Queued Destroy calls take effect last, so destroyed objects leave the list at the end of the
    /// frame.
    /// </summary>
    public static class Host
    {
        public static TextWriter Out = Console.Out;
        public static float Step = 1f / 30f;
        public static Func<string, Object> PrefabProvider;

        internal static double clock;
        internal static int frame;
        internal static bool tapDown;
        internal static Vector3 mousePosition;

        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly List<Invocation> invokes = new List<Invocation>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<Type, MethodInfo[]> lifeMethods = new Dictionary<Type, MethodInfo[]>();
        private static bool building;
        private static Vector3? queuedTap;
        private static string requestedScene;
        private static AsyncOperation requestedOperation;

        public static string SceneName { get; private set; }

        public static IEnumerable<GameObject> Roots { get { return Live().Where(go => go.transform.parent == null); } }

        public static void RegisterScene(string name, Action build) { scenes[name] = build; }

        // DontDestroyOnLoad されたもの以外を破棄し、ビルダーを実行してから Awake
        public static void LoadScene(string name)
        {
            foreach (GameObject root in Roots.Where(r => !r.persistent).ToList()) DestroyNow(root);
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            SceneName = name;
            foreach (GameObject root in Roots.ToList()) AwakeTree(root);
            FlushDestroy();
        }

        public static void MakePrefab(GameObject go) { MarkAsset(go); }

        public static void Tap(Vector3 screenPosition) { queuedTap = screenPosition; }

        public static void Run(float seconds)
        {
            double end = clock + seconds - 1e-6;
            while (clock < end) Frame();
        }

        public static void Frame()
        {
            frame++;
            clock += Step;
            if (queuedTap.HasValue)
            {
                mousePosition = queuedTap.Value;
                tapDown = true;
                queuedTap = null;
            }
            foreach (GameObject root in Roots.ToList()) AwakeTree(root);
            List<MonoBehaviour> behaviours = Running();
            foreach (MonoBehaviour mb in behaviours.Where(b => !b.started))
            {
                if (!Runs(mb)) continue;
                mb.started = true;
                CallLife(mb, 1);
            }
            foreach (MonoBehaviour mb in Running().Where(b => b.started))
            {
                if (Runs(mb)) CallLife(mb, 2);
            }
            foreach (Invocation inv in invokes.Where(i => clock >= i.at - 1e-6).ToList())
            {
                invokes.Remove(inv);
                if (inv.owner) Call(inv.owner, FindMethod(inv.owner.GetType(), inv.method, 0), null);
            }
            foreach (Routine r in routines.ToList())
            {
                if (r.done) continue;
                // Only a destroyed owner ends a coroutine here; Unity also stops a behaviour's
                // coroutines when its GameObject is deactivated, which this loop does not do.
                if (!r.owner) { r.Finish(); continue; }
                if (Ready(r)) Advance(r);
            }
            routines.RemoveAll(r => r.done);
            if (requestedScene != null)
            {
                string name = requestedScene;
                AsyncOperation op = requestedOperation;
                requestedScene = null;
                LoadScene(name);
                op.isDone = true;
            }
            FlushDestroy();
            tapDown = false;
        }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IEnumerable<GameObject> Live() { return objects.Where(go => !go.destroyed); }

        internal static void MarkAsset(GameObject go)
        {
            go.asset = true;
            objects.Remove(go);
            foreach (Transform child in go.transform) MarkAsset(child.gameObject);
        }

        internal static AsyncOperation RequestScene(string name)
        {
            requestedScene = name;
            requestedOperation = new AsyncOperation();
            return requestedOperation;
        }

        // アクティブになったオブジェクトのまだ Awake していないコンポーネントに Awake
        internal static void AwakeTree(GameObject go)
        {
            if (building || go.asset || go.destroyed || !go.activeInHierarchy) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.awoken || mb.destroyed) continue;
                mb.awoken = true;
                CallLife(mb, 0);
            }
            foreach (Transform child in go.transform) AwakeTree(child.gameObject);
        }

        private static List<MonoBehaviour> Running()
        {
            return Live().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        private static bool Runs(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.awoken && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        private static void CallLife(MonoBehaviour mb, int which)
        {
            Type t = mb.GetType();
            if (!lifeMethods.TryGetValue(t, out MethodInfo[] methods))
            {
                // Only Awake, Start and Update are looked up; Unity also calls messages such as
                // OnEnable, LateUpdate and OnDestroy, which this loop does not call.
                methods = new[] { FindMethod(t, "Awake", 0), FindMethod(t, "Start", 0), FindMethod(t, "Update", 0) };
                lifeMethods[t] = methods;
            }
            if (methods[which] != null) Call(mb, methods[which], null);
        }

        internal static MethodInfo FindMethod(Type t, string name, int parameterCount)
        {
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameterCount);
                if (m != null) return m;
            }
            return null;
        }

        // 例外は Unity と同じく表示して続ける
        internal static void Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            if (m == null)
            {
                Out.WriteLine("error: no such method on " + mb.GetType().Name);
                return;
            }
            try
            {
                object result = m.Invoke(mb, args);
                if (result is IEnumerator e) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException e) { Error(e.InnerException); }
        }

        internal static void Error(Exception e)
        {
            Out.WriteLine("error: " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());
        }

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new Invocation { owner = owner, method = method, at = clock + delay });
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator it)
        {
            var r = new Routine { owner = owner, it = it, handle = new Coroutine() };
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        private static void Advance(Routine r)
        {
            try
            {
                if (!r.it.MoveNext())
                {
                    r.Finish();
                    return;
                }
            }
            catch (Exception e)
            {
                Error(e);
                r.Finish();
                return;
            }
            r.frame = frame;
            r.wait = r.it.Current;
            if (r.wait is WaitForSeconds w) r.until = clock + w.seconds;
            else if (r.wait is IEnumerator nested) r.wait = StartCoroutine(r.owner, nested);
        }

        private static bool Ready(Routine r)
        {
            switch (r.wait)
            {
                case WaitForSeconds _: return frame > r.frame && clock >= r.until - 1e-6;
                case WaitUntil u: return u.predicate();
                case AsyncOperation op: return op.isDone;
                case Coroutine c: return c.done;
                default: return frame > r.frame;
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj is object && !destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        private static void FlushDestroy()
        {
            while (destroyQueue.Count > 0)
            {
                Object obj = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (obj is GameObject go) DestroyNow(go);
                else if (obj is Component c)
                {
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            foreach (Transform child in go.transform) DestroyNow(child.gameObject);
            go.destroyed = true;
            foreach (Component c in go.components) c.destroyed = true;
            go.transform.SetParent(null, false);
            objects.Remove(go);
        }

        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator it;
            public object wait;
            public double until;
            public int frame;
            public bool done;
            public Coroutine handle;

            public void Finish()
            {
                done = true;
                handle.done = true;
            }
        }

        private class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
        }
    }
}
