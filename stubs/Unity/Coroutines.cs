// Stands in for the engine's coroutines (Coroutine, YieldInstruction, WaitForEndOfFrame); off the frame
// loop's thread StartCoroutine queues the coroutine for the next frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    public class YieldInstruction { }

    /// <summary>A running coroutine.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal volatile bool m_Done;
        internal Coroutines.Phase m_WaitPhase;
        internal int m_ResumeFrame;
        internal Coroutine m_WaitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator root)
        {
            m_Owner = owner;
            m_Stack.Push(root);
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    internal static class Coroutines
    {
        internal enum Phase { None, Update, EndOfFrame }

        private static readonly object s_Lock = new object();
        private static readonly List<Coroutine> s_Pending = new List<Coroutine>();
        private static readonly List<Coroutine> s_Running = new List<Coroutine>();
        private static bool s_FrameOpen;
        private static Phase s_DonePhase = Phase.None; // last phase run in the open frame

        private static bool OnLoopThread
        {
            get
            {
                var main = Player.s_MainThread;
                return main == null || main == Thread.CurrentThread;
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("Coroutine couldn't be started: the routine is null");
                return null;
            }
            var co = new Coroutine(owner, routine);
            // Unlike Unity, which allows StartCoroutine only on the main thread, this stub lets
            // another thread call it: the coroutine is queued and returned at once, and
            // DrainPending begins it later.
            if (!OnLoopThread)
            {
                lock (s_Lock) s_Pending.Add(co);
                return co;
            }
            Begin(co);
            return co;
        }

        private static void Begin(Coroutine co)
        {
            if (!CanRun(co.m_Owner))
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{co.m_Owner?.name}' is inactive!");
                co.m_Done = true;
                return;
            }
            lock (s_Lock) s_Running.Add(co);
            Step(co);
        }

        private static bool CanRun(MonoBehaviour owner) =>
            owner != null && owner.gameObject != null && owner.gameObject.activeInHierarchy;

        /// <summary>Starts the coroutines queued from other threads.</summary>
        internal static void DrainPending()
        {
            Coroutine[] batch;
            lock (s_Lock)
            {
                if (s_Pending.Count == 0) return;
                batch = s_Pending.ToArray();
                s_Pending.Clear();
            }
            foreach (var co in batch)
                if (!co.m_Done) Begin(co);
        }

        /// <summary>Runs the coroutine until its next yield, and records what it waits for.</summary>
        private static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { Finish(co); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.m_Done) return; // stopped from inside
                if (!moved)
                {
                    co.m_Stack.Pop();
                    continue;
                }

                co.m_WaitFor = null;
                switch (top.Current)
                {
                    case WaitForEndOfFrame _:
                        co.m_WaitPhase = Phase.EndOfFrame;
                        co.m_ResumeFrame = s_FrameOpen && s_DonePhase < Phase.EndOfFrame ? Time.frameCount : Time.frameCount + 1;
                        return;
                    case Coroutine other:
                        if (other.m_Done) continue;
                        co.m_WaitFor = other;
                        co.m_WaitPhase = Phase.Update;
                        co.m_ResumeFrame = Time.frameCount + 1;
                        return;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default: // null and anything else: the next frame
                        co.m_WaitPhase = Phase.Update;
                        co.m_ResumeFrame = Time.frameCount + 1;
                        return;
                }
            }
        }

        private static void Finish(Coroutine co)
        {
            co.m_Done = true;
            lock (s_Lock) s_Running.Remove(co);
        }

        /// <summary>Marks a frame open with no phase run yet.</summary>
        internal static void BeginFrame()
        {
            s_FrameOpen = true;
            s_DonePhase = Phase.None;
        }

        /// <summary>Resumes every coroutine waiting for this phase of the current frame.</summary>
        internal static void Run(Phase phase)
        {
            Coroutine[] batch;
            lock (s_Lock) batch = s_Running.ToArray();
            int frame = Time.frameCount;
            foreach (var co in batch)
            {
                if (co.m_Done || co.m_WaitPhase != phase || co.m_ResumeFrame > frame) continue;
                if (co.m_WaitFor != null && !co.m_WaitFor.m_Done) continue;
                if (!CanRun(co.m_Owner)) { Finish(co); continue; }
                Step(co);
            }
            s_DonePhase = phase;
        }

        /// <summary>Marks the frame closed: coroutines yielding between frames resume in the next one.</summary>
        internal static void EndFrame()
        {
            s_FrameOpen = false;
            s_DonePhase = Phase.None;
        }

        /// <summary>Stops the owner's coroutines (its object left the live scene or was destroyed).</summary>
        internal static void StopAll(MonoBehaviour owner)
        {
            Coroutine[] all;
            lock (s_Lock)
            {
                var list = new List<Coroutine>(s_Running);
                list.AddRange(s_Pending);
                all = list.ToArray();
                s_Pending.RemoveAll(c => ReferenceEquals(c.m_Owner, owner));
            }
            foreach (var co in all)
                if (ReferenceEquals(co.m_Owner, owner)) Finish(co);
        }

        internal static void Clear()
        {
            lock (s_Lock)
            {
                foreach (var co in s_Running) co.m_Done = true;
                foreach (var co in s_Pending) co.m_Done = true;
                s_Running.Clear();
                s_Pending.Clear();
            }
            s_FrameOpen = false;
            s_DonePhase = Phase.None;
        }
    }
}
