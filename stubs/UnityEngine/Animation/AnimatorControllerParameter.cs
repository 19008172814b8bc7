// Stand-in for UnityEngine.AnimatorControllerParameter and AnimatorControllerParameterType: a controller parameter's name and kind.
namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    [System.Serializable]
    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
    }
}
