/*
 * Reveals star sprites one at a time, playing a zoom curve and an alpha curve on each, followed by
 * a Delay in milliseconds. ReInit hides every star and, on its first call, records each star's
 * color and size, which later calls restore. UpdateStars animates only the stars from the last
 * shown count up to the new count, adding to the running job when there is one.
 * OnAnimationCompleted receives AnimationCompletedParam when the root job completes.
 */
using UnityEngine;
using System.Collections;

using PureGUI;

    public class StarsAnimator : MonoBehaviour
    {
        public PureSprite[] Stars;
        public AnimationCurve ZoomCurve;
        public AnimationCurve AlphaCurve;
        /// <summary>
        /// Delay is in milliseconds and is divided by 1000 before use.
        /// </summary>
        public int Delay;

        bool _inited = false;
        Color[] _inititalColor;
        float[] _inititalWidth;
        float[] _inititalHeight;
        int _lastStars;

        Job _starsAnimateJob;

        public System.Action<int> OnAnimationCompleted;
        public int AnimationCompletedParam;

        public void ReInit()
        {
            // The callback is cleared here, so it must be assigned after ReInit.
            OnAnimationCompleted = null;
            _lastStars = 0;
            // The arrays are sized from Stars only on the first call; later calls restore the
            // recorded color and size, which AnimateStar overwrote.
            if (!_inited)
            {
                _inititalColor = new Color[Stars.Length];
                _inititalWidth = new float[Stars.Length];
                _inititalHeight = new float[Stars.Length];
            }
            for (int i = 0; i < Stars.Length; i++)
            {
                Stars[i].Active = false;
                if (_inited)
                {
                    Stars[i].Color = _inititalColor[i];
                    Stars[i].Transform.Width = _inititalWidth[i];
                    Stars[i].Transform.Height = _inititalHeight[i];
                    Stars[i].Transform.UpdateTransform();
                }
                else
                {
                    _inititalColor[i] = Stars[i].Color;
                    _inititalWidth[i] = Stars[i].Transform.Width;
                    _inititalHeight[i] = Stars[i].Transform.Height;
                }
            }
            _inited = true;
        }

        protected void OnDisable()
        {
            if (_starsAnimateJob != null)
            {
                _starsAnimateJob.kill();
                // The handler is detached from the killed job, and the field is cleared so the
                // next UpdateStars creates a fresh job.
                _starsAnimateJob.jobComplete -= AnimationCompleted;
            }
            _starsAnimateJob = null;
        }

        public void SetLastStars(int count)
        {
            _lastStars = count;
        }

        void AnimationCompleted(bool obj)
        {
            if (_starsAnimateJob != null)
            {
                _starsAnimateJob.jobComplete -= AnimationCompleted;
            }
            if (OnAnimationCompleted != null)
            {
                OnAnimationCompleted(AnimationCompletedParam);
            }
        }

        public void UpdateStars(int count)
        {
            if (_lastStars < count)
            {
                // For example, with _lastStars 1 and count 3, Stars[1] and Stars[2] are animated.
                // A count no larger than _lastStars does nothing, and a count above Stars.Length
                // throws an IndexOutOfRangeException.
                for (int i = _lastStars; i < count; i++)
                {
                    // A new job, subscribed to the completion handler, is created only when none
                    // is running; otherwise the star is added to the running job as a child.
                    if (_starsAnimateJob == null || !_starsAnimateJob.running)
                    {
                        _starsAnimateJob = new Job(AnimateStar(Stars[i]));
                        _starsAnimateJob.jobComplete += AnimationCompleted;
                    }
                    else
                    {
                        _starsAnimateJob.createAndAddChildJob(AnimateStar(Stars[i]));
                    }
                }
                _lastStars = count;
            }
        }

        IEnumerator AnimateStar(PureSprite star)
        {
            star.Active = true;
            MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "star"));
            float time = 0f;
            float length = ZoomCurve[ZoomCurve.length - 1].time;
            // The zoom multiplies the star's size at the moment its animation starts, so ReInit's
            // restore keeps repeated reveals from compounding.
            float sx = star.Transform.Width;
            float sy = star.Transform.Height;
            while (Mathf.Abs(time - length) > float.Epsilon)
            {
                // Clamping time to the curve length makes it reach length exactly, which ends the
                // loop.
                time = Mathf.Clamp(time + PureTimer.DeltaTime, 0, length);
                float zoom = ZoomCurve.Evaluate(time);
                star.Transform.Width = sx * zoom;
                star.Transform.Height = sy * zoom;
                star.Transform.UpdateTransform();
                float alpha = AlphaCurve.Evaluate(time);
                // The color's red, green and blue are forced to white and only the alpha follows
                // the curve; ReInit restores the recorded color.
                star.Color = new Color(1, 1, 1, alpha);
                yield return null;
            }

            float startedAt = Time.realtimeSinceStartup;
            float delaySeconds = (Delay / 1000f);
            while (Time.realtimeSinceStartup - startedAt < delaySeconds)
            {
                yield return null;
            }
        }
    }
