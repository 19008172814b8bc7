// Stand-in for UnityEngine.YieldInstruction, CustomYieldInstruction, WaitForSeconds and WaitForSecondsRealtime.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Waits in scaled time, so it halts while Time.timeScale is 0.
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    // Yielded as a nested routine: it keeps the coroutine waiting a frame at a time while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    // Waits in unscaled time, so it runs on while Time.timeScale is 0.
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        double m_WaitUntil = -1;

        public WaitForSecondsRealtime(float time) => waitTime = time;

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0)
                    m_WaitUntil = Time.UnscaledTimeD + waitTime;
                bool wait = Time.UnscaledTimeD + Time.Epsilon < m_WaitUntil;
                if (!wait)
                    m_WaitUntil = -1;
                return wait;
            }
        }

        public override void Reset() => m_WaitUntil = -1;
    }
}
