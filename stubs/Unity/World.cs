// Stand-in of the Unity engine: the scene, the frame loop, lifecycle messages and coroutines on
// virtual time (each frame 1/30 s). Written from the game's calls; no engine code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Done from the start here, so a coroutine yielding one resumes on the next frame. In
        /// Unity isDone stays false until the operation finishes.
        /// </summary>
        public bool isDone { get; internal set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly string methodName;
        internal bool stopped, done;
        internal object waitingOn;
        internal float resumeAt;
        internal int resumeFrame;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string name) { this.owner = owner; stack.Push(routine); methodName = name; }
    }

    public static class Time
    {
        public static float deltaTime => 1f / 30f;
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed, settable fields in this stub. Unity's Screen.width and height are read-only
        /// properties giving the real screen or window size.
        /// </summary>
        public static int width = 1080, height = 1920;
    }

    /// <summary>The running scene: root objects, started behaviours and coroutines.</summary>
    public static class World
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static bool LoadingAsset;
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static List<Coroutine> coroutines = new List<Coroutine>();
        static bool endOfFrame;
        public static bool QuitRequested { get; internal set; }

        /// <summary>Clears the scene and every engine static (for a fresh start, as tests need).</summary>
        public static void Reset()
        {
            roots.Clear(); awoken.Clear(); started.Clear(); coroutines.Clear();
            Time.time = 0; Time.frameCount = 0; QuitRequested = false;
            Input.Reset(); PlayerPrefs.Reload(); Resources.Clear(); Camera.main_ = null; AndroidJavaObject.Calls.Clear();
        }

        public static IEnumerable<GameObject> Roots => roots.ToList();

        internal static void Awaken(Component c)
        {
            if (!(c is MonoBehaviour mb) || c.gameObject.isAsset) return;
            if (awoken.Add(c)) { Send(c, "Awake"); if (c.destroyed || !c.gameObject.activeInHierarchy) return; }
            if (mb.enabled) Send(c, "OnEnable");
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (var c in go.components.ToList())
            {
                if (!(c is MonoBehaviour mb)) continue;
                if (active) Awaken(c);
                else { if (mb.enabled && awoken.Contains(c)) Send(c, "OnDisable"); StopAll(c); }
                if (active != go.activeInHierarchy) return;
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) ActivationChanged(child.gameObject, active);
        }

        internal static void Send(GameObject go, string method, object arg)
        {
            foreach (var c in go.components.ToList()) Send(c, method, arg);
        }
        internal static void Send(Component c, string method, object arg = null)
        {
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length <= 1 && !x.ContainsGenericParameters);
                if (m == null) continue;
                var ps = m.GetParameters();
                try { m.Invoke(c, ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) }); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
                return;
            }
        }

        static IEnumerable<MonoBehaviour> ActiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var r in roots.ToList()) Collect(r, list);
            return list;
        }
        static void Collect(GameObject go, List<MonoBehaviour> list)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components) if (c is MonoBehaviour mb && mb.enabled) list.Add(mb);
            foreach (var ch in go.transform.children.ToList()) Collect(ch.gameObject, list);
        }

        /// <summary>Sends a message to every active behaviour (OnApplicationPause, OnApplicationQuit...).</summary>
        public static void Broadcast(string method, object arg = null)
        {
            foreach (var mb in ActiveBehaviours()) if (!mb.destroyed) Send(mb, method, arg);
        }

        /// <summary>Runs one frame: Start, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            // This stub never sends FixedUpdate. Unity runs it on the fixed time step before
            // Update.
            Time.frameCount++;
            Time.time += Time.deltaTime;
            foreach (var mb in ActiveBehaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && started.Add(mb)) Send(mb, "Start");
            foreach (var mb in ActiveBehaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && started.Contains(mb)) Send(mb, "Update");
            ResumeCoroutines(false);
            foreach (var mb in ActiveBehaviours())
                if (!mb.destroyed && mb.isActiveAndEnabled && started.Contains(mb)) Send(mb, "LateUpdate");
            endOfFrame = true;
            ResumeCoroutines(true);
            endOfFrame = false;
            Input.EndFrame();
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name = null)
        {
            var co = new Coroutine(owner, routine, name);
            if (!owner.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!"); co.done = true; return co; }
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopAll(Component owner) { foreach (var c in coroutines) if (c.owner == owner) c.stopped = true; }
        internal static void StopByName(Component owner, string name) { foreach (var c in coroutines) if (c.owner == owner && c.methodName == name) c.stopped = true; }

        static void ResumeCoroutines(bool atEndOfFrame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.stopped || co.done) continue;
                if (!Ready(co, atEndOfFrame)) continue;
                co.waitingOn = null;
                Advance(co);
            }
            coroutines.RemoveAll(c => c.stopped || c.done);
        }

        static bool Ready(Coroutine co, bool atEndOfFrame)
        {
            switch (co.waitingOn)
            {
                case WaitForEndOfFrame _: return atEndOfFrame;
                case WaitForSeconds _: return !atEndOfFrame && Time.time >= co.resumeAt - 1e-4f;
                case Coroutine inner: return !atEndOfFrame && (inner.done || inner.stopped) && Time.frameCount >= co.resumeFrame;
                case AsyncOperation op: return !atEndOfFrame && op.isDone && Time.frameCount >= co.resumeFrame;
                // WaitForFixedUpdate falls to this default and resumes one frame later. In Unity
                // it resumes after the next FixedUpdate step.
                default: return !atEndOfFrame && Time.frameCount >= co.resumeFrame;
            }
        }

        static void Advance(Coroutine co)
        {
            while (!co.stopped && co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.done = true; return; }
                if (co.stopped) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitingOn = y;
                if (y is WaitForSeconds ws) co.resumeAt = Time.time + ws.seconds;
                co.resumeFrame = Time.frameCount + 1;
                if (y is WaitForEndOfFrame && !endOfFrame) co.resumeFrame = Time.frameCount;
                return;
            }
            co.done = true;
        }
    }
}
