// Stand-in for UnityEngine.Animation, AnimationState, AnimationClip and Animator: state only,
// nothing is animated. An Animation keeps its clips (the serialized list plus its default clip)
// and which clip plays since when; a clip counts as playing until its length has passed in game
// time. A clip of length 0, as every placeholder clip is, finishes at once.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>An animation asset. There are no animation files here, so its length is set by whoever makes it.</summary>
    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AnimationState
    {
        internal AnimationState(AnimationClip clip) { this.clip = clip; }

        public AnimationClip clip { get; }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [field: SerializeField] public AnimationClip clip { get; set; }
        AnimationClip playingClip;
        float startTime;

        IEnumerable<AnimationClip> Clips
        {
            get
            {
                var clips = m_Animations.Where(c => c != null).ToList();
                if (clip != null && !clips.Contains(clip)) clips.Insert(0, clip);
                return clips;
            }
        }

        public IEnumerator GetEnumerator() { return Clips.Select(c => new AnimationState(c)).GetEnumerator(); }

        public AnimationClip GetClip(string name) { return Clips.FirstOrDefault(c => c.name == name); }

        public bool isPlaying { get { return playingClip != null && Time.time < startTime + playingClip.length; } }

        public bool Play() { return Begin(clip); }
        public bool Play(string animation) { return Begin(GetClip(animation)); }

        bool Begin(AnimationClip toPlay)
        {
            if (toPlay == null) return false;
            playingClip = toPlay;
            startTime = Time.time;
            return true;
        }

        /// <summary>Sends the playing clip back to its start.</summary>
        public void Rewind() { startTime = Time.time; }
    }

    public sealed class Animator : Behaviour { }
}
