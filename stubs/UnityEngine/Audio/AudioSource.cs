// Stand-in for UnityEngine.AudioSource: plays its clip for the clip's length of unscaled time (looping: until stopped); no sound is made.
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private AudioMixerGroup m_Output;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private float m_Pitch = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private float m_SpatialBlend;
        [SerializeField] private float m_DopplerLevel = 1f;
        [SerializeField] private AudioRolloffMode m_RolloffMode = AudioRolloffMode.Logarithmic;
        [SerializeField] private float m_Spread;
        [System.NonSerialized] private bool m_Playing;
        [System.NonSerialized] private float m_StartTime;

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }

        public AudioMixerGroup outputAudioMixerGroup { get { return m_Output; } set { m_Output = value; } }

        public float volume { get { return m_Volume; } set { m_Volume = System.Math.Clamp(value, 0f, 1f); } }

        public float pitch { get { return m_Pitch; } set { m_Pitch = value; } }

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }

        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = value; } }

        public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }

        public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }

        public float spread { get { return m_Spread; } set { m_Spread = value; } }

        /// <summary>False once the clip's length of unscaled time has passed since Play (unless looping), after Stop, or when disabled.</summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing || m_Clip == null) return false;
                // Elapsed time ignores pitch here, while Unity plays a 2-second clip at pitch 2 in
                // 1 second; a 2-second clip started at unscaled time 10 stops counting as playing
                // at 12.
                if (!m_Loop && Time.unscaledTime - m_StartTime >= m_Clip.length) m_Playing = false;
                return m_Playing;
            }
        }

        public void Play()
        {
            m_Playing = m_Clip != null;
            m_StartTime = Time.unscaledTime;
        }

        public void Stop()
        {
            m_Playing = false;
        }

        private void OnEnable()
        {
            if (m_PlayOnAwake) Play();
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
