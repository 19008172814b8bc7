// Stand-in for UnityEngine.Coroutine: a running routine (with its nested routines) and what it waits for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();

        internal readonly MonoBehaviour Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool Done;
        int m_ResumeFrame;
        double m_ResumeTime;
        Coroutine m_WaitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            m_Stack.Push(routine);
        }

        internal void Stop()
        {
            Done = true;
            m_Stack.Clear();
        }

        bool Ready => Time.frameCount >= m_ResumeFrame
            && Time.TimeD + Time.Epsilon >= m_ResumeTime
            && (m_WaitFor == null || m_WaitFor.Done);

        // Advances until the routine yields something to wait for or ends; a nested IEnumerator runs
        // to completion first, and its caller goes on in the same step when it ends.
        internal void Step()
        {
            while (!Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Stop();
                    EngineLoop.ReportException(e);
                    return;
                }
                if (Done)
                    return;
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                        Done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    m_Stack.Push(nested);
                    continue;
                }
                m_ResumeFrame = Time.frameCount + 1;
                m_ResumeTime = yielded is WaitForSeconds wait ? Time.TimeD + wait.Seconds : 0;
                m_WaitFor = yielded as Coroutine;
                return;
            }
        }

        // Resumes every coroutine whose wait is over; coroutines of inactive or destroyed owners stop.
        internal static void ResumeAll()
        {
            int count = Running.Count;
            for (int i = 0; i < count; i++)
            {
                Coroutine c = Running[i];
                if (c.Done)
                    continue;
                if (!c.Owner || !c.Owner.gameObject.activeInHierarchy)
                    c.Stop();
                else if (c.Ready)
                    c.Step();
            }
            Running.RemoveAll(c => c.Done);
        }
    }
}
