// Stand-in for Unity's audio (not Unity's code), written from the game's callers: nothing is heard.
// An AudioSource plays its clip for the clip's length in unscaled time (at least the frame it started
// in), forever when it loops, and counts its one-shots; an AudioMixer keeps the exposed parameters it
// is given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        [SerializeField] private float m_Length;

        /// <summary>Seconds (a placeholder clip from Resources lasts 0).</summary>
        public float length => m_Length;
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip m_Clip;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;
        [SerializeField] private Audio.AudioMixerGroup m_Output;
        private bool playing;
        private int startFrame;
        private float endTime;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public bool playOnAwake
        {
            get => m_PlayOnAwake;
            set => m_PlayOnAwake = value;
        }

        public Audio.AudioMixerGroup outputAudioMixerGroup
        {
            get => m_Output;
            set => m_Output = value;
        }

        public bool isPlaying => playing && isActiveAndEnabled
            && (m_Loop || Time.frameCount == startFrame || Time.unscaledTime < endTime);

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            playing = true;
            startFrame = Time.frameCount;
            endTime = Time.unscaledTime + m_Clip.length;
        }

        public void Stop() => playing = false;

        /// <summary>How many one-shots the source was asked to play (nothing is heard).</summary>
        public int oneShotCount { get; private set; }

        /// <summary>Plays the clip on top of the source's own clip; isPlaying does not change.</summary>
        public void PlayOneShot(AudioClip clip) => oneShotCount++;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> exposed = new Dictionary<string, float>();

        /// <summary>Sets an exposed parameter (the stand-in exposes any name).</summary>
        public bool SetFloat(string name, float value)
        {
            exposed[name] = value;
            return true;
        }
    }

    public class AudioMixerGroup : Object
    {
        [SerializeField] private AudioMixer m_AudioMixer;

        /// <summary>The mixer the group belongs to (a group always has one).</summary>
        public AudioMixer audioMixer => m_AudioMixer ?? (m_AudioMixer = new AudioMixer { name = name });
    }
}
