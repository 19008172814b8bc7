// Stand-in for UnityEngine.Audio.AudioMixerGroup: a mixer output known by its name (made with AudioMixer.AddGroup).
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
