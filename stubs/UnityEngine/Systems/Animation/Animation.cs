// Stand-in for UnityEngine (Unity engine): legacy Animation component and clips, tracking which state plays against the host clock. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{

    /// <summary>
    /// Animation keeps named states whose time is derived from Time.time since each Play.
    /// </summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal float startTime = -1f;
        public string name { get; set; }
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public float time
        {
            get => enabled ? (Time.time - startTime) * speed : 0f;
            set => startTime = Time.time - (speed != 0f ? value / speed : 0f);
        }
        public float normalizedTime { get => length > 0f ? time / length : 0f; set => time = value * length; }

        internal bool Running => enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong ||
                                             wrapMode == WrapMode.ClampForever || time < length);
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name]
        {
            get
            {
                // Any name gets a new state here; Unity returns null for a name with no clip.
                if (!states.TryGetValue(name, out var s))
                    states[name] = s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : null, wrapMode = wrapMode };
                return s;
            }
        }

        public void AddClip(AnimationClip clip, string newName) => this[newName].clip = clip;

        public bool isPlaying
        {
            get { foreach (var s in states.Values) if (s.Running) return true; return false; }
        }

        public bool IsPlaying(string name) => states.TryGetValue(name, out var s) && s.Running;

        public bool Play() => clip != null && Play(clip.name);

        /// <summary>
        /// Always returns true, even with no clip; Unity returns false then.
        /// </summary>
        public bool Play(string animation)
        {
            foreach (var s in states.Values) s.enabled = false;
            var st = this[animation];
            st.enabled = true;
            st.startTime = Time.time;
            return true;
        }

        public void Stop() { foreach (var s in states.Values) s.enabled = false; }
        public void Stop(string name) { if (states.TryGetValue(name, out var s)) s.enabled = false; }
        public void Rewind() { foreach (var s in states.Values) s.startTime = Time.time; }
        public void Rewind(string name) { if (states.TryGetValue(name, out var s)) s.startTime = Time.time; }
    }
}
