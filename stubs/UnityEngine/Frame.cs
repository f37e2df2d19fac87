// Stand-in for UnityEngine's frame: Time, Application, Debug, coroutines and the engine loop the host calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float unscaledDeltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public static class Application
    {
        /// <summary>
        /// Settable here, while Unity's Application.dataPath is read-only and set by the player.
        /// </summary>
        public static string dataPath { get; set; } = System.IO.Path.Combine(Environment.CurrentDirectory, "Data");
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
        public static event Action onBeforeRender;
        internal static void BeforeRender() => onBeforeRender?.Invoke();
        // There is no browser here: the URLs asked for are kept, in order, for whoever wants to know.
        public static readonly List<string> openedURLs = new List<string>();
        public static void OpenURL(string url) { openedURLs.Add(url); Debug.Log("OpenURL: " + url); }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Operations finish at once here; a coroutine waiting on one resumes next frame.
    public class AsyncOperation : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingFor;
        internal float resumeAt;
        internal int steppedFrame = -1;
        internal bool done;
    }

    // The engine's loop: the host calls RunFrame once per frame.
    public static class EngineLoop
    {
        internal static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static float fixedTime;

        // Rendering hook for the camera stand-in: runs after Application.onBeforeRender, before end-of-frame coroutines.
        public static event Action onRender;

        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.deltaTime = deltaTime * Time.timeScale;
            foreach (var mb in Live()) if (!mb.started && Alive(mb)) { mb.started = true; Send(mb, "Start"); }
            // In Unity, Time.deltaTime and Time.time read inside FixedUpdate give the fixed step
            // and the fixed clock. This stub leaves both at the frame's values, so with
            // fixedDeltaTime 0.02 and frames of 1/60, a frame runs one or no FixedUpdate pass and
            // that pass still sees deltaTime 1/60.
            for (; Time.fixedDeltaTime > 0 && fixedTime <= Time.time; fixedTime += Time.fixedDeltaTime)
                foreach (var mb in Live()) if (mb.started && Alive(mb)) Send(mb, "FixedUpdate");
            foreach (var mb in Live()) if (mb.started && Alive(mb)) Send(mb, "Update");
            StepCoroutines(false);
            foreach (var mb in Live()) if (mb.started && Alive(mb)) Send(mb, "LateUpdate");
            DestroyDue();
            Application.BeforeRender();
            onRender?.Invoke();
            StepCoroutines(true);
            DestroyDue();
            Time.time += Time.deltaTime;
            Time.unscaledTime += deltaTime;
            Time.frameCount++;
        }

        public static void LoadScene(string sceneName) => SceneManagement.SceneManager.LoadScene(sceneName);

        static List<MonoBehaviour> Live() =>
            GameObject.registry.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        static bool Alive(MonoBehaviour mb) => mb && mb.enabled && mb.gameObject.activeInHierarchy;

        static void DestroyDue()
        {
            var due = pendingDestroys.Where(p => p.at <= Time.time).ToList();
            pendingDestroys.RemoveAll(p => p.at <= Time.time);
            foreach (var (obj, _) in due) Object.DestroyNow(obj);
        }

        // Calls the (usually private) instance method of that name, with no parameter or with value; true if there was one.
        public static bool Send(object target, string method, object value = null)
        {
            var type = target.GetType();
            if (!methods.TryGetValue((type, method), out var m))
            {
                for (var t = type; m == null && t != null && t != typeof(Object); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(x => x.Name == method && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                methods[(type, method)] = m;
            }
            if (m == null) return false;
            try
            {
                var r = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { value });
                if (r is IEnumerator e && target is MonoBehaviour mb) Start(mb, e);
            }
            catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
            return true;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            co.steppedFrame = Time.frameCount;
            co.waitingFor = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogError(ex); co.stack.Clear(); break; }
                if (!more) { co.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingFor = top.Current;
                if (top.Current is WaitForSeconds w) co.resumeAt = Time.time + w.seconds;
                return;
            }
            co.done = true;
        }

        static void StepCoroutines(bool endOfFrame)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { co.done = true; continue; }
                var w = co.waitingFor;
                if (endOfFrame != w is WaitForEndOfFrame) continue;
                if (!endOfFrame && (co.steppedFrame == Time.frameCount || w is WaitForSeconds && Time.time < co.resumeAt
                    || w is Coroutine other && !other.done)) continue;
                Step(co);
            }
            coroutines.RemoveAll(c => c.done);
        }
    }
}
