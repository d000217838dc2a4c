// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate,
// CustomYieldInstruction, WaitUntil, WaitWhile, WaitForSecondsRealtime, AsyncOperation, plus the coroutine runner.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class YieldInstruction { }

    public partial class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_root;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal object m_wait;
        internal int m_waitFrame;
        internal float m_waitUntil;
        internal bool m_endOfFrame;
        internal Coroutine() { }
    }

    public partial class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_pred;
        public WaitUntil(Func<bool> predicate) { m_pred = predicate; }
        public override bool keepWaiting => !m_pred();
    }
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_pred;
        public WaitWhile(Func<bool> predicate) { m_pred = predicate; }
        public override bool keepWaiting => m_pred();
    }
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_until < 0f) m_until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_until) return true;
                m_until = -1f; return false;
            }
        }
    }

    // Finished when isDone turns true (setting isDone true raises `completed` once).
    public partial class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        Action<AsyncOperation> m_completed;
        public bool isDone
        {
            get => m_isDone;
            internal set
            {
                bool was = m_isDone; m_isDone = value;
                if (value && !was)
                {
                    if (progress < 1f) progress = 1f;
                    var c = m_completed; m_completed = null;
                    if (c != null) try { c(this); } catch (Exception e) { Debug.LogException(e); }
                }
            }
        }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed
        {
            add { if (m_isDone) value(this); else m_completed += value; }
            remove { m_completed -= value; }
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{(owner == null ? "null" : owner.name)}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_root = routine, m_methodName = method };
            co.m_stack.Push(routine);
            s_running.Add(co);
            Step(co);
            return co;
        }

        internal static void Finish(Coroutine co) { co.m_done = true; co.m_stack.Clear(); co.m_wait = null; }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> pred)
        {
            foreach (var co in s_running) if (!co.m_done && (object)co.m_owner == owner && pred(co)) Finish(co);
        }

        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                if (co.m_stack.Count == 0) { Finish(co); ResumeWaiters(co); return; }
                var top = co.m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, co.m_owner); Finish(co); return; }
                if (co.m_done) return;
                if (!moved) { co.m_stack.Pop(); continue; }
                var cur = top.Current;
                if (cur is IEnumerator ie) { if (ie != top) co.m_stack.Push(ie); else { SetWait(co, null); return; } continue; }
                SetWait(co, cur);
                return;
            }
        }

        // Like Unity: a coroutine waiting on another resumes as soon as that one ends.
        static void ResumeWaiters(Coroutine done)
        {
            foreach (var w in s_running.ToArray())
                if (!w.m_done && w.m_wait == done && !Object.IsNull(w.m_owner) && w.m_owner.gameObject.activeInHierarchy) { w.m_wait = null; Step(w); }
        }

        static void SetWait(Coroutine co, object w)
        {
            co.m_wait = w; co.m_waitFrame = Time.frameCount; co.m_endOfFrame = w is WaitForEndOfFrame;
            if (w is WaitForSeconds s) co.m_waitUntil = Time.time + s.m_Seconds;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.m_wait)
            {
                case WaitForEndOfFrame _: return false;
                case WaitForSeconds s: return co.m_waitFrame < Time.frameCount && Time.time >= co.m_waitUntil;
                case Coroutine c: return c.m_done;
                case AsyncOperation a: return a.isDone;
                default: return co.m_waitFrame < Time.frameCount;
            }
        }

        // endOfFrame=false: after Update; endOfFrame=true: the WaitForEndOfFrame pass.
        internal static void Run(bool endOfFrame)
        {
            foreach (var co in s_running.ToArray())
            {
                if (co.m_done) continue;
                if (Object.IsNull(co.m_owner) || !co.m_owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                bool go;
                if (endOfFrame) go = co.m_endOfFrame;
                else
                {
                    try { go = Ready(co); } catch (Exception e) { Debug.LogException(e, co.m_owner); Finish(co); continue; }
                }
                if (!go) continue;
                co.m_endOfFrame = false; co.m_wait = null;
                Step(co);
            }
            s_running.RemoveAll(c => c.m_done);
        }
    }
}
