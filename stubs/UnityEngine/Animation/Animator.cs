// Stand-in for UnityEngine.Animator: keeps bool and trigger parameters and the state last played; no clips run.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [SerializeField] private List<AnimatorControllerParameter> m_Parameters = new List<AnimatorControllerParameter>();
        [System.NonSerialized] private Dictionary<string, bool> m_Values = new Dictionary<string, bool>();
        [System.NonSerialized] private int m_StateHash;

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

        /// <summary>The trigger stays set until ResetTrigger (no transition consumes it here).</summary>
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

        /// <summary>Stand-in extra: makes stateName the current state; a name without a layer gets "Base Layer.".</summary>
        public void Play(string stateName)
        {
            m_StateHash = StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName);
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
    }
}
