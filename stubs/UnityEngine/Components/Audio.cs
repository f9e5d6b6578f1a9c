// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and AudioRolloffMode: state
// only, no sound is made. A source keeps its settings and whether it plays: Play starts its clip
// (time then counts up from 0 with game time, to the clip's length unless it loops) and Stop ends
// it; PlayOneShot would mix a clip in over it and leaves its state alone.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

    /// <summary>A sound asset. There are no sound files here, so its length is set by whoever makes it.</summary>
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        [SerializeField] float m_Volume = 1f;
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public bool loop { get; set; }
        [field: SerializeField] public float spatialBlend { get; set; }
        [field: SerializeField] public AudioRolloffMode rolloffMode { get; set; }
        [field: SerializeField] public float spread { get; set; }
        [field: SerializeField] public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        bool playing;
        float startTime;

        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }

        /// <summary>Seconds into the clip: 0 when stopped.</summary>
        public float time
        {
            get
            {
                if (!playing || clip == null) return 0f;
                float elapsed = Time.time - startTime;
                if (loop) return clip.length > 0f ? elapsed % clip.length : 0f;
                return System.Math.Min(elapsed, clip.length);
            }
        }

        public void Play()
        {
            playing = clip != null;
            startTime = Time.time;
        }

        public void Stop() { playing = false; }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }
}
