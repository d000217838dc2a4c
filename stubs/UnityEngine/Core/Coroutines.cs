// Stand-in for UnityEngine.YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction, AsyncOperation, plus the coroutine runner.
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

    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Finished when isDone turns true.
    public partial class AsyncOperation : YieldInstruction
    {
        bool m_isDone;
        public bool isDone
        {
            get => m_isDone;
            internal set
            {
                bool was = m_isDone; m_isDone = value;
                if (value && !was && progress < 1f) progress = 1f;
            }
        }
        public float progress { get; internal set; }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> s_running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (Object.IsNull(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{(owner == null ? "null" : owner.name)}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_owner = owner, m_root = routine };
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
