// Stand-in for UnityEngine.AudioClip: a sound asset with a name and a length (host and tests create them with new AudioClip { name = ..., length = ... }).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        /// <summary>Seconds; settable in the stand-in (the imported asset's length).</summary>
        public float length { get; set; }
    }
}
