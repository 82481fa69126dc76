// Stand-in for UnityEngine and UnityEngine.Audio (Unity engine): audio sources, clips and mixers that hold values and keep play state; no sound. Not the real engine.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    // Playback is tracked against the host's clock: a non-looping clip stops being "playing" once its length has elapsed.
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public int priority { get; set; } = 128;
        public AudioRolloffMode rolloffMode { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        float startTime = -1f, pausedAt = -1f;

        float Elapsed => (pausedAt >= 0f ? pausedAt : Time.time) - startTime;

        public bool isPlaying
        {
            get
            {
                if (startTime < 0f || pausedAt >= 0f || clip == null) return false;
                if (loop) return true;
                return Elapsed < clip.length / Mathf.Max(Mathf.Abs(pitch), 0.0001f);
            }
        }

        public float time
        {
            get
            {
                if (startTime < 0f || clip == null) return 0f;
                var t = Mathf.Max(0f, Elapsed) * pitch;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { startTime = (pausedAt >= 0f ? pausedAt : Time.time) - value / Mathf.Max(Mathf.Abs(pitch), 0.0001f); }
        }

        public void Play() { startTime = Time.time; pausedAt = -1f; }
        public void PlayDelayed(float delay) { startTime = Time.time + delay; pausedAt = -1f; }
        /// <summary>
        /// Does nothing here; Unity plays the clip once on this source.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot, float volumeScale = 1f) { }
        public void Stop() { startTime = -1f; pausedAt = -1f; }
        public void Pause() { if (startTime >= 0f && pausedAt < 0f) pausedAt = Time.time; }
        public void UnPause() { if (pausedAt >= 0f) { startTime += Time.time - pausedAt; pausedAt = -1f; } }

        /// <summary>
        /// Does nothing here; Unity creates a temporary object at the position, plays the clip on
        /// it and removes it afterwards.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();
        public AudioMixerSnapshot currentSnapshot { get; internal set; }

        /// <summary>
        /// Stores any name and returns true; Unity returns false when the mixer exposes no
        /// parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        public AudioMixerSnapshot FindSnapshot(string name)
        {
            // An unknown name creates and caches a new snapshot here; Unity returns null.
            if (!snapshots.TryGetValue(name, out var s)) snapshots[name] = s = new AudioMixerSnapshot { name = name, audioMixer = this };
            return s;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; set; }
    }

    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; set; }
        public void TransitionTo(float timeToReach) { if (audioMixer != null) audioMixer.currentSnapshot = this; }
    }
}
