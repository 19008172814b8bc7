// Stand-in for the engine's player loop: the host and tests drive frames, reset the world and make prefabs.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal sealed class PendingInvoke
        {
            internal readonly MonoBehaviour Owner;
            internal readonly string Method;
            internal readonly double Due;
            internal readonly int Frame;

            internal PendingInvoke(MonoBehaviour owner, string method, double due)
            {
                Owner = owner;
                Method = method;
                Due = due;
                Frame = Time.frameCount;
            }
        }

        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();
        internal static readonly List<Object> DestroyQueue = new List<Object>();
        internal static readonly List<PendingInvoke> Invokes = new List<PendingInvoke>();
        internal static bool InFrame;

        // Exceptions thrown by game callbacks, in order; the frame goes on unless RethrowExceptions.
        public static readonly List<Exception> Errors = new List<Exception>();
        public static bool RethrowExceptions;

        // Raised by Reset so that stand-ins holding static state clear it.
        public static event Action Resetting;

        internal static void ReportException(Exception e)
        {
            Debug.LogException(e);
            Errors.Add(e);
            if (RethrowExceptions)
                ExceptionDispatchInfo.Capture(e).Throw();
        }

        // One frame: Destroy calls made between frames (as if at the end of the previous one), Start,
        // fixed steps on scaled time (FixedUpdate + physics), Update, Invoke timers, coroutines,
        // animators, LateUpdate, then the Destroy queue and a pending scene load.
        public static void Frame(float deltaTime)
        {
            if (InFrame)
                throw new InvalidOperationException("EngineLoop.Frame called from inside a frame.");
            if (deltaTime < 0f)
                throw new ArgumentOutOfRangeException(nameof(deltaTime));
            InFrame = true;
            try
            {
                Time.BeginFrame(deltaTime);
                FlushDestroyQueue();
                RunStarts();
                while (Time.FixedAccumulator + Time.Epsilon >= Time.fixedDeltaTime)
                {
                    Time.FixedAccumulator -= Time.fixedDeltaTime;
                    Time.InFixedStep = true;
                    RunPhase(Msg.FixedUpdate);
                    try
                    {
                        Physics2D.Simulate(Time.fixedDeltaTime);
                    }
                    catch (Exception e)
                    {
                        ReportException(e);
                    }
                    Time.InFixedStep = false;
                }
                RunPhase(Msg.Update);
                RunInvokes();
                Coroutine.ResumeAll();
                Animator.UpdateAll();
                RunPhase(Msg.LateUpdate);
                EndOfFrame();
            }
            finally
            {
                Time.InFixedStep = false;
                InFrame = false;
            }
        }

        // Frames of `step` until `seconds` of unscaled time have passed.
        public static void Run(float seconds, float step = 1f / 60f)
        {
            if (step <= 0f)
                throw new ArgumentOutOfRangeException(nameof(step));
            for (double elapsed = 0; elapsed + Time.Epsilon < seconds; elapsed += step)
                Frame(step);
        }

        // Start runs once, before the first Update, for every live component (including ones created by a Start).
        static void RunStarts()
        {
            for (int i = 0; i < Components.Count; i++)
            {
                Component c = Components[i];
                if (c.m_Live && !c.m_Started && !c.IsDestroyed)
                {
                    c.m_Started = true;
                    Messages.Call(c, Msg.Start);
                }
            }
        }

        static void RunPhase(Msg msg)
        {
            int count = Components.Count;
            for (int i = 0; i < count; i++)
            {
                Component c = Components[i];
                if (c.m_Live && c.m_Started && !c.IsDestroyed && c.MessageMethods[(int)msg] != null)
                    Messages.Call(c, msg);
            }
        }

        // Due invokes in order of due time; ones made during this pass wait for the next frame.
        static void RunInvokes()
        {
            int frame = Time.frameCount;
            while (true)
            {
                int best = -1;
                for (int i = 0; i < Invokes.Count; i++)
                {
                    PendingInvoke p = Invokes[i];
                    if (p.Frame < frame && Time.TimeD + Time.Epsilon >= p.Due
                        && (best < 0 || p.Due < Invokes[best].Due))
                        best = i;
                }
                if (best < 0)
                    break;
                PendingInvoke due = Invokes[best];
                Invokes.RemoveAt(best);
                if (!due.Owner)
                    continue;
                var method = Messages.FindParameterless(due.Owner.GetType(), due.Method);
                if (method == null)
                    Debug.LogError("Trying to Invoke method: " + due.Owner.GetType().Name + "." + due.Method + " couldn't be called.");
                else
                    Messages.Invoke(method, due.Owner, null);
            }
        }

        static void EndOfFrame()
        {
            FlushDestroyQueue();
            SceneManager.LoadPending(FlushDestroyQueue);
            GameObjects.RemoveAll(g => g.IsDestroyed);
            Components.RemoveAll(c => c.IsDestroyed);
            ScriptableObjects.RemoveAll(s => s.IsDestroyed);
            Invokes.RemoveAll(p => !p.Owner);
        }

        static void FlushDestroyQueue()
        {
            while (DestroyQueue.Count > 0)
            {
                Object[] batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (Object o in batch)
                    DestroyNow(o);
            }
        }

        // Re-evaluates every component under go after its activation (or asset state) changed.
        internal static void RefreshHierarchy(GameObject go)
        {
            foreach (GameObject g in Subtree(go))
                foreach (Component c in g.Components.ToArray())
                    c.RefreshState();
        }

        static List<GameObject> Subtree(GameObject go)
        {
            var all = new List<GameObject> { go };
            for (int i = 0; i < all.Count; i++)
                foreach (Transform child in all[i].transform.m_Children)
                    all.Add(child.gameObject);
            return all;
        }

        // Destroys at once: OnDisable on live components, then OnDestroy on awoken ones, then detaches.
        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.IsDestroyed)
                return;
            switch (obj)
            {
                case GameObject go:
                    List<GameObject> all = Subtree(go);
                    foreach (GameObject g in all)
                        foreach (Component c in g.Components.ToArray())
                            Disable(c);
                    foreach (GameObject g in all)
                        foreach (Component c in g.Components.ToArray())
                            if (c.m_Awoken && !c.IsDestroyed)
                                Messages.Call(c, Msg.OnDestroy);
                    go.transform.AttachRaw(null);
                    foreach (GameObject g in all)
                    {
                        foreach (Component c in g.Components)
                            c.IsDestroyed = true;
                        g.IsDestroyed = true;
                    }
                    break;
                case Transform t:
                    t.IsQueuedForDestroy = false;
                    Debug.LogError("Destroying the Transform component of " + t.name + " is not allowed; destroy its GameObject.");
                    break;
                case Component c:
                    Disable(c);
                    if (c.m_Awoken)
                        Messages.Call(c, Msg.OnDestroy);
                    c.gameObject.Components.Remove(c);
                    c.IsDestroyed = true;
                    break;
                case ScriptableObject so:
                    so.Unload();
                    so.IsDestroyed = true;
                    break;
                default:
                    obj.IsDestroyed = true;
                    break;
            }
        }

        static void Disable(Component c)
        {
            c.OnHierarchyInactive();
            c.SetLive(false);
        }

        // A GameObject in asset space: it and its children get no lifecycle, are not found by Find*,
        // and survive scene loads; Instantiate makes live scene copies of it.
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name) { IsAssetRoot = true };
        }

        // Forgets the whole world (every object counts as destroyed; no callbacks run) and all engine
        // state, then raises Resetting.
        public static void Reset()
        {
            if (InFrame)
                throw new InvalidOperationException("EngineLoop.Reset called from inside a frame.");
            foreach (Coroutine c in Coroutine.Running)
                c.Stop();
            foreach (GameObject g in GameObjects)
            {
                g.IsDestroyed = true;
                foreach (Component c in g.Components)
                    c.IsDestroyed = true;
            }
            foreach (ScriptableObject so in ScriptableObjects)
                so.IsDestroyed = true;
            GameObjects.Clear();
            Components.Clear();
            ScriptableObjects.Clear();
            DestroyQueue.Clear();
            Invokes.Clear();
            Coroutine.Running.Clear();
            Errors.Clear();
            SceneManager.ResetState();
            Resources.Clear();
            Time.ResetState();
            PlayerPrefs.ResetCache();
            Application.ResetState();
            Screen.ResetState();
            Resetting?.Invoke();
        }
    }
}
