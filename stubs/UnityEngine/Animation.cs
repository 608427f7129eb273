// Stand-in for UnityEngine (Unity 4.6 API): Animation, AnimationState, AnimationClip and Animator. Nothing is animated:
// an animation finishes at once; a clip keeps its length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        float curvesLength;

        public AnimationClip()
        {
        }

        /// <summary>As long as its longest curve.</summary>
        public float length
        {
            get { return curvesLength; }
        }

        public WrapMode wrapMode { get; set; }

        /// <summary>Animates nothing: the curve only makes the clip last at least to its last key.</summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curvesLength = Mathf.Max(curvesLength, curve[curve.length - 1].time);
        }
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name)
        {
            this.name = name;
        }

        public string name { get; private set; }

        /// <summary>The clip of that name, if the Animation holds one.</summary>
        internal AnimationClip clip;

        public float time { get; set; }

        public float normalizedTime { get; set; }

        public float speed { get; set; } = 1f;

        public float normalizedSpeed { get; set; }

        public float length
        {
            get { return clip != null ? clip.length : 0f; }
        }

        public WrapMode wrapMode { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        // The clips added, each under its name (copied with the component, as a prefab's clips are).
        readonly List<AnimationClip> clips = new List<AnimationClip>();

        /// <summary>The default clip: none on a blank object.</summary>
        public AnimationClip clip { get; set; }

        public bool isPlaying
        {
            get { return false; }
        }

        /// <summary>A state for any name, made on first use, so callers that set speed or time always have one.</summary>
        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!states.TryGetValue(name, out state))
                    states[name] = state = new AnimationState(name);
                state.clip = GetClip(name);
                return state;
            }
        }

        /// <summary>Keeps a copy of the clip under the name.</summary>
        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationClip named = (AnimationClip)Instantiate(clip);
            named.name = newName;
            clips.Add(named);
        }

        public AnimationClip GetClip(string name)
        {
            return clips.Find(c => c.name == name);
        }

        public bool Play()
        {
            return false;
        }

        public bool Play(string animation)
        {
            return false;
        }

        public AnimationState PlayQueued(string animation)
        {
            return this[animation];
        }

        public bool IsPlaying(string name)
        {
            return false;
        }

        public void Stop()
        {
        }

        public void Rewind()
        {
        }
    }

    public enum AnimatorUpdateMode
    {
        Normal = 0,
        AnimatePhysics = 1,
        UnscaledTime = 2
    }

    public sealed class Animator : Behaviour
    {
        public AnimatorUpdateMode updateMode { get; set; }
    }
}
