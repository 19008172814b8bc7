// Stand-in for UnityEngine.Audio.AudioMixer: keeps its exposed float parameters and its groups.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> m_Groups = new List<AudioMixerGroup>();

        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value)
        {
            return m_Floats.TryGetValue(name, out value);
        }

        /// <summary>The groups whose path ("Master/Music") contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return m_Groups.FindAll(group => group.name.Contains(subPath)).ToArray();
        }

        /// <summary>Stand-in extra: adds a group as the asset would define it; path like "Master/Music".</summary>
        public AudioMixerGroup AddGroup(string path)
        {
            AudioMixerGroup group = new AudioMixerGroup { name = path };
            m_Groups.Add(group);
            return group;
        }
    }
}
