// Stand-in for UnityEngine.Animator: keeps bool and trigger parameters, and plays the states its controller declares (clip events, state behaviours).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        [System.NonSerialized] private Dictionary<string, bool> m_Values = new Dictionary<string, bool>();
        [SerializeField] private List<AnimatorState> m_States = new List<AnimatorState>();
        [SerializeField] private AnimatorUpdateMode m_UpdateMode;
        [System.NonSerialized] private int m_StateHash;
        [System.NonSerialized] private int m_Current = -1;
        [System.NonSerialized] private float m_StateTime;
        [System.NonSerialized] private bool m_Fresh;

        /// <summary>Normal follows scaled time, UnscaledTime runs while the time scale is 0.</summary>
        public AnimatorUpdateMode updateMode
        {
            get { return m_UpdateMode; }
            set { m_UpdateMode = value; }
        }

        /// <summary>The parameters declared with AddParameter plus every one set so far.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get { return m_Parameters.ToArray(); }
        }

        public int parameterCount
        {
            get { return m_Parameters.Count; }
        }

        /// <summary>A stable 32-bit FNV-1a hash of the name.</summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name) hash = (hash ^ c) * 16777619;
                return (int)hash;
            }
        }

        public bool GetBool(string name)
        {
            return m_Values.TryGetValue(name, out bool value) && value;
        }

        public void SetBool(string name, bool value)
        {
            AddParameter(name, AnimatorControllerParameterType.Bool);
            m_Values[name] = value;
        }

        /// <summary>The trigger stays set until ResetTrigger, or until a declared state it enters uses it up.</summary>
        public void SetTrigger(string name)
        {
            AddParameter(name, AnimatorControllerParameterType.Trigger);
            m_Values[name] = true;
        }

        public void ResetTrigger(string name)
        {
            AddParameter(name, AnimatorControllerParameterType.Trigger);
            m_Values[name] = false;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(m_StateHash);
        }

        /// <summary>Stand-in extra: whether the trigger is set.</summary>
        public bool GetTrigger(string name)
        {
            return GetBool(name);
        }

        /// <summary>Stand-in extra: declares a parameter of the controller, as the asset would (no-op when it exists).</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            foreach (AnimatorControllerParameter parameter in m_Parameters)
            {
                if (parameter.name == name) return;
            }
            m_Parameters.Add(new AnimatorControllerParameter { name = name, type = type });
        }

        /// <summary>
        /// Stand-in extra: declares a state of the controller, as the asset would; the first one
        /// declared is the entry state. See AnimatorState for the condition; a trigger condition is a
        /// parameter declared as a trigger (AddParameter, or set with SetTrigger), else it is a bool.
        /// </summary>
        public AnimatorState AddState(string name, float length, string condition = null, string next = null)
        {
            var state = new AnimatorState { name = name, length = length, condition = condition, next = next };
            m_States.Add(state);
            return state;
        }

        // Deactivated or disabled, the animator goes back to its entry state (its parameters stay).
        private void OnDisable()
        {
            m_Current = -1;
        }

        // The engine's animation step, after Update and the coroutines, before LateUpdate.
        internal static void UpdateAll()
        {
            List<Component> all = EngineLoop.Components;
            int count = all.Count;
            for (int i = 0; i < count; i++)
            {
                if (all[i] is Animator animator && animator.m_Live && !animator.IsDestroyed && animator.m_States.Count > 0)
                    animator.Step(animator.m_UpdateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime);
            }
        }

        private void Step(float deltaTime)
        {
            if (m_Current < 0)
                Enter(0);
            for (int i = 0; i < m_States.Count && m_Live; i++)
            {
                string condition = m_States[i].condition;
                if (condition == null)
                    continue;
                string name = condition.TrimStart('!');
                bool trigger = m_Parameters.Exists(p => p.name == name && p.type == AnimatorControllerParameterType.Trigger);
                bool met = name == condition ? GetBool(name) : !GetBool(name);
                if (!met || (!trigger && i == m_Current))
                    continue;
                if (trigger)
                    m_Values[condition] = false;
                Enter(i);
                break;
            }
            // Through the clip's events to its end, then on to the next state with the time left over.
            for (int hops = 0; hops < 16 && m_Live && m_Current >= 0; hops++)
            {
                int current = m_Current;
                AnimatorState state = m_States[current];
                float from = m_StateTime;
                m_StateTime = Math.Min(from + deltaTime, state.length);
                deltaTime -= m_StateTime - from;
                bool fresh = m_Fresh;
                m_Fresh = false;
                foreach (AnimationEvent e in state.events.ToArray())
                {
                    if ((fresh ? e.time >= from : e.time > from) && e.time <= m_StateTime)
                    {
                        Messages.Send(gameObject, e.functionName, null, SendMessageOptions.RequireReceiver, false);
                        if (!m_Live || IsDestroyed || m_Current != current)
                            return;
                    }
                }
                if (m_StateTime < state.length || state.next == null)
                    return;
                Enter(m_States.FindIndex(s => s.name == state.next));
            }
        }

        // OnStateExit on the state left, then OnStateEnter on the one entered.
        private void Enter(int index)
        {
            if (m_Current >= 0)
            {
                AnimatorState left = m_States[m_Current];
                foreach (StateMachineBehaviour behaviour in left.behaviours.ToArray())
                {
                    try { behaviour.OnStateExit(this, new AnimatorStateInfo(m_StateHash), 0); }
                    catch (Exception e) { EngineLoop.ReportException(e); }
                    if (!m_Live)
                        return;
                }
            }
            AnimatorState state = m_States[index];
            m_Current = index;
            m_StateTime = 0f;
            m_Fresh = true;
            m_StateHash = StringToHash("Base Layer." + state.name);
            foreach (StateMachineBehaviour behaviour in state.behaviours.ToArray())
            {
                try { behaviour.OnStateEnter(this, new AnimatorStateInfo(m_StateHash), 0); }
                catch (Exception e) { EngineLoop.ReportException(e); }
                if (!m_Live || m_Current != index)
                    return;
            }
        }
    }
}
