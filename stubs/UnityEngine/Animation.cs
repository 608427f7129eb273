// Stand-in for UnityEngine (Unity 4.6 API): Animation, AnimationState, AnimationClip and Animator. Nothing is animated:
// an animation finishes at once.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        public AnimationClip()
        {
        }

        public float length
        {
            get { return 0f; }
        }

        public WrapMode wrapMode { get; set; }
    }

    public sealed class AnimationState
    {
        internal AnimationState(string name)
        {
            this.name = name;
        }

        public string name { get; private set; }

        public float time { get; set; }

        public float normalizedTime { get; set; }

        public float speed { get; set; } = 1f;

        public float normalizedSpeed { get; set; }

        public float length
        {
            get { return 0f; }
        }

        public WrapMode wrapMode { get; set; }
    }

    public sealed class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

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
                return state;
            }
        }

        public AnimationClip GetClip(string name)
        {
            return null;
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
