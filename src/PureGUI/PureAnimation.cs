/*
 * Plays a named clip on the GameObject's animation member whenever the component is enabled, if
 * AutoPlay is set. Play does nothing unless the sibling PureWidget has UseAnimation set. It logs a
 * warning instead of playing when the name is empty or no animation is attached.
 */
using UnityEngine;
using System;

namespace PureGUI
{
    [Serializable]
    [AddComponentMenu("PureGUI/Animation Component")]
    [RequireComponent(typeof(PureWidget))]
    
    public class PureAnimation : PureComponent
    {
        [SerializeField]
        private bool autoPlay = true;
        [SerializeField]
        private String animationName = String.Empty;
        
        public bool AutoPlay
        {
            get { return autoPlay; }
            set { autoPlay = value; }
        }
        
        public String AnimationName
        {
            get { return animationName; }
            set { animationName = value; }
        }
        
        /// <summary>
        /// This runs on every enable, not only the first, so reactivating the object plays the clip
        /// again.
        /// </summary>
        void OnEnable()
        {
            if (AutoPlay)
                Play();
        }
        
        public void Play()
        {
            if (Widget.UseAnimation == true)
            {
                if (String.IsNullOrEmpty(AnimationName))
                {
                    Debug.LogWarning("Widget UseAnimation == true but AnimationName Is null or empty");
                    return;
                }
                if (animation == null)
                {
                    Debug.LogWarning("Widget UseAnimation == true but AnimationComponent not found");
                    return;
                }
                animation.Play(animationName);
            }
        }
        
        public bool IsPlaying
        {
            // Reads the animation member directly, without the UseAnimation and name checks that
            // Play makes.
            get { return animation.IsPlaying(animationName); }
        }
        
    }
}
