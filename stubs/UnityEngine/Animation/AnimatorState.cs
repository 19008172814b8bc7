// Stand-in for a state of an animator controller asset: its clip's length and events, its behaviours, what enters it and what follows it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    /// <summary>A clip event: the method sent to the animator's object at that time of the state.</summary>
    [System.Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName;
    }

    /// <summary>
    /// A state, entered from any state when its condition holds: a trigger (used up on entry), a bool
    /// that is true, or "!" and a bool that is false (a bool does not enter the state it is in). After
    /// length seconds it goes to next, or holds where there is none.
    /// </summary>
    [System.Serializable]
    public class AnimatorState
    {
        public string name;
        public float length;
        public string condition;
        public string next;
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        public List<AnimationEvent> events = new List<AnimationEvent>();

        /// <summary>Adds a clip event; events are added in time order.</summary>
        public AnimatorState AddEvent(float time, string functionName)
        {
            events.Add(new AnimationEvent { time = time, functionName = functionName });
            return this;
        }

        public AnimatorState AddBehaviour(StateMachineBehaviour behaviour)
        {
            behaviours.Add(behaviour);
            return this;
        }
    }
}
