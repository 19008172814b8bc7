// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke on top of Behaviour.
using System;
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Runs the routine up to its first yield at once; returns null if the object is inactive.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
                throw new ArgumentNullException(nameof(routine));
            if (IsDestroyed || !gameObject.activeInHierarchy || gameObject.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            Coroutine.Running.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.Owner == this)
                routine.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutine.Running)
                if (c.Owner == this)
                    c.Stop();
        }

        // Calls the named method after `time` seconds of scaled time.
        public void Invoke(string methodName, float time)
        {
            EngineLoop.Invokes.Add(new EngineLoop.PendingInvoke(this, methodName, Time.TimeD + time));
        }

        public void CancelInvoke()
        {
            EngineLoop.Invokes.RemoveAll(i => ReferenceEquals(i.Owner, this));
        }

        internal override void OnHierarchyInactive() => StopAllCoroutines();
    }
}
