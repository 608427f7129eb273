/*
 * Shows an integer counter in a PureFXFLabelWidget, formatted through Mask and an optional digit
 * helper. It can count smoothly from the previous number to the new one over SmoothTime while
 * keeping an icon animation playing. Setting CounterValue is the entry point: it either writes the
 * text at once or starts UpdateText, and both paths end in SetSpriteText. SetSpriteText records
 * the shown number as _oldValue and resizes the background to the text. The _initialized flag
 * makes the first value set after Awake or re-enable appear at once.
 */
using System.Collections;

using PureGUI;
using UnityEngine;

    public class SmoothTextCounter : MonoBehaviour
    {
        public enum AnimationType
        {
            None,
            AnimationComponent,
            CounterSpriteAnimation
        }

        public PureWidget Icon;
        public PureWidget Back;
        public float BackOverSize;

        public float SmoothTime = 1.1f;

        public bool ToDigitNumber = true;
        public bool EnableSmooth = true;

        int _newValue;
        int _oldValue;
        CounterSpriteAnimation _spriteAnimationController;
        /// <summary>
        /// The detected animation type is cached the first time it is read, so an animation added
        /// to Icon later is not picked up.
        /// </summary>
        AnimationType? _animationComponentType;
        float _timer;
        bool _initialized;
        Job _iconPulseJob;

        /// <summary>
        /// Mask is a string.Format pattern whose {0} receives the formatted number. When Mask is
        /// empty, the number is shown on its own.
        /// </summary>
        public string Mask = string.Empty;

        public CounterSpriteAnimation SpriteAnimationController
        {
            get
            {
                if (Icon == null)
                {
                    return null;
                }

                if (_spriteAnimationController == null)
                {
                    _spriteAnimationController = Icon.gameObject.GetComponent<CounterSpriteAnimation>();
                }

                return _spriteAnimationController;
            }
        }

        public AnimationType AnimationComponentType
        {
            get
            {
                if (_animationComponentType == null)
                {
                    _animationComponentType = AnimationType.None;
                    if (Icon != null)
                    {
                        // A plain animation component on Icon takes precedence over a
                        // CounterSpriteAnimation.
                        if (Icon.AnimationComponent != null)
                        {
                            _animationComponentType = AnimationType.AnimationComponent;
                        }
                        else if (SpriteAnimationController != null)
                        {
                            _animationComponentType = AnimationType.CounterSpriteAnimation;
                        }
                    }
                }

                return (AnimationType)_animationComponentType;
            }
        }

        public PureFXFLabelWidget FxfSprite
        {
            get; private set;
        }

        protected void Awake()
        {
            InitFxfSprite();
        }

        void OnDisable()
        {
            ResetInited();
        }

        public void ResetInited()
        {
            _initialized = false;
        }

        public void SetInited()
        {
            _initialized = true;
        }

        /// <summary>
        /// Returns whether the label exists. On the first successful lookup it turns off clipping
        /// and zeroes the label's transform size, and after that the cached widget is returned
        /// straight away.
        /// </summary>
        public bool InitFxfSprite()
        {
            if (FxfSprite != null)
            {
                return true;
            }

            FxfSprite = GetComponent<PureFXFLabelWidget>();

            if (FxfSprite == null)
            {
                return false;
            }

            FxfSprite.GetFXFText().ClipLimit = TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP;
            FxfSprite.Transform.Width = 0;
            FxfSprite.Transform.Height = 0;

            return true;
        }

        public int CounterValue
        {
            set
            {
                // UpdateText writes each displayed number into _oldValue, so after it is stopped
                // here a new count starts from the number currently on screen.
                StopCoroutine("UpdateText");

                if (!InitFxfSprite())
                {
                    return;
                }

                // On the animated path StartCoroutine runs UpdateText up to its first yield, so
                // the cleared text is filled again within this same call.
                FxfSprite.Text = string.Empty;
                _newValue = value;
                // The count animates only when the feature flag, EnableSmooth, an active object
                // and a prior initialization all hold; in every other case the number is set at
                // once.
                if (Feature.SmoothCountersAnimations() && EnableSmooth && gameObject.activeInHierarchy && _initialized)
                {
                    if (_newValue != _oldValue)
                    {
                        StartCoroutine("UpdateText");
                    }
                    else
                    {
                        SetSpriteText(_newValue);
                    }
                }
                else
                {
                    SetSpriteText(_newValue);
                }

                SetInited();
            }
        }

        IEnumerator UpdateText()
        {
            float value = _oldValue;
            // For example, counting from 100 to 250 with SmoothTime 1.1 gives delta ≈ -136.4, so
            // the displayed value rises about 136 per second and is rounded each frame.
            float delta = (_oldValue - _newValue) / SmoothTime;
            int ivalue = Mathf.RoundToInt(value);
            _timer = Time.time;

            // If the rounded start already equals the target, the loop is skipped and only the
            // final snap runs.
            if (ivalue != _newValue)
            {
                while (Time.time - _timer < SmoothTime)
                {
                    value -= delta * PureTimer.DeltaTime;
                    value = _oldValue < _newValue ? Mathf.Clamp(value, _oldValue, _newValue) : Mathf.Clamp(value, _newValue, _oldValue);
                    ivalue = Mathf.RoundToInt(value);
                    _oldValue = ivalue;
                    SetSpriteText(ivalue);

                    // The icon animation is restarted whenever it finishes, so it plays for as
                    // long as the count is moving.
                    if (AnimationComponentType == AnimationType.AnimationComponent)
                    {
                        if (!Icon.AnimationComponent.IsPlaying)
                        {
                            Icon.AnimationComponent.Play();
                        }
                    }
                    else if (AnimationComponentType == AnimationType.CounterSpriteAnimation && !SpriteAnimationController.Running)
                    {
                        SpriteAnimationController.StartAnimation(null);
                    }

                    yield return null;
                }
            }

            // When the time runs out the counter snaps to the exact target, which covers frames
            // where rounding or the clamp fell short.
            _oldValue = _newValue;
            SetSpriteText(_newValue);
        }

        public void PulseIcon(float timeInSeconds)
        {
            // Any running pulse is killed first, so only one pulse job exists at a time.
            if (_iconPulseJob != null && _iconPulseJob.running)
            {
                _iconPulseJob.kill();
            }

            _iconPulseJob = new Job(IconPulse(timeInSeconds), true);
        }

        private IEnumerator IconPulse(float timeInSeconds)
        {
            if (Icon == null || Icon.AnimationComponent == null)
            {
                yield break;
            }

            float startTime = Time.realtimeSinceStartup;

            // For timeInSeconds of real time, the Icon animation is played again each time it
            // stops.
            while (Time.realtimeSinceStartup - startTime <= timeInSeconds)
            {
                if (!Icon.AnimationComponent.IsPlaying)
                {
                    Icon.AnimationComponent.Play();
                }

                yield return null;
            }
        }

        private void SetSpriteText(int val)
        {
            if (!InitFxfSprite())
            {
                return;
            }

            // For example, the Mask "x{0}" with the value 1500 shows "x" followed by the helper's
            // output for 1500.
            FxfSprite.Text = !string.IsNullOrEmpty(Mask) ? string.Format(Mask, GetValue(val)) : GetValue(val);
            _oldValue = val;
            SetupCounterBackWidthAndPosition(FxfSprite, Back);
        }

        private string GetValue(int value)
        {
            return ToDigitNumber ? PureTextHelper.ToDigitNumber(value) : value.ToString();
        }

        private void SetupCounterBackWidthAndPosition(PureFXFLabelWidget counter, PureWidget counterBack)
        {
            if (counterBack == null)
            {
                return;
            }

            float counterWidth = counter.GetTextWidth();
            // A zero text width leaves the background as it is.
            if (counterWidth == 0)
            {
                return;
            }

            // The background is sized to the text width plus BackOverSize padding.
            counterBack.Transform.Width = counterWidth + BackOverSize;
            counterBack.Transform.UpdateTransform();
        }

        public void SetFontStyle(exSpriteFontStyle style)
        {
            if(!InitFxfSprite())
            {
                return;
            }
            FxfSprite.FontStyle = style;
        }
    }
