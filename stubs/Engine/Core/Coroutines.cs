// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, WaitUntil, AsyncOperation, ...), for the .NET build.
using System;
using System.Collections;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    /// <summary>
    /// Calling Reset on this stub runs the empty base method, so a deadline already set in m_Until
    /// stays until the wait runs out. Unity's WaitForSecondsRealtime overrides Reset to clear that
    /// deadline, so the wait starts over. This stub also has no waitTime property to read or change
    /// the length of the wait.
    /// </summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        readonly float m_Seconds;
        public WaitForSecondsRealtime(float time) { m_Seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + m_Seconds;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        bool m_IsDone;
        public bool isDone => m_IsDone;
        public float progress { get; internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        Action<AsyncOperation> m_Completed;
        // As in Unity, a handler added after completion is called at once.
        public event Action<AsyncOperation> completed
        {
            add { if (m_IsDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Finish()
        {
            if (m_IsDone) return;
            m_IsDone = true;
            progress = 1f;
            var handlers = m_Completed;
            m_Completed = null;
            handlers?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        object m_Wait;
        int m_WaitFrame;
        float m_ResumeAt;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        internal bool Ready(bool endOfFrame)
        {
            if (m_Wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= m_WaitFrame) return false;
            switch (m_Wait)
            {
                case WaitForSeconds _: return Time.time >= m_ResumeAt;
                case Coroutine c: return c.m_Done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // Runs the routine (and any IEnumerator it yields, nested) up to its next wait.
        internal void Step()
        {
            while (m_Stack.Count > 0)
            {
                var e = m_Stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, m_Owner); m_Done = true; return; }
                if (m_Done) return;
                if (!more) { m_Stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator nested) { m_Stack.Push(nested); continue; }
                m_Wait = y;
                m_WaitFrame = Time.frameCount;
                if (y is WaitForSeconds w) m_ResumeAt = Time.time + w.m_Seconds;
                return;
            }
            m_Done = true;
        }
    }
}

namespace StandIn
{
    using UnityEngine;

    internal static class Scheduler
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine);
            s_Running.Add(co);
            co.Step();
            return co;
        }

        internal static void Stop(Coroutine co) { if (co != null) co.m_Done = true; }
        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var co in s_Running) if (ReferenceEquals(co.m_Owner, owner)) co.m_Done = true;
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (var co in s_Running.ToArray())
                if (!co.m_Done && co.Ready(endOfFrame)) co.Step();
            s_Running.RemoveAll(co => co.m_Done);
        }

        internal static void Reset() => s_Running.Clear();
    }
}
