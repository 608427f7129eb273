/*
 * Sets a sprite's width to show a value's position between a minimum and a maximum, like a fill
 * bar. The value can also be animated from the previously shown value over SmoothTime seconds. The
 * full width is read once from the sprite and used as the 100% reference. After enable, the first
 * SetValue always applies at once, and later calls animate when smoothing is on and the object is
 * active.
 */
using System.Collections;
using UnityEngine;
using PureGUI;

    public class SmoothScale : MonoBehaviour
    {
        const float SmoothTime = 1.1f;

        PureSprite _sprite;
        float oldValue;
        float newValue;
        /// <summary>
        /// maxWidth is captured the first time Sprite is read. Later width changes made by SetWidth
        /// therefore never alter the reference.
        /// </summary>
        float? maxWidth = null;
        float minValue;
        float maxValue;
        float _time;

        public bool EnableSmooth = true;
        /// <summary>
        /// value is the currently displayed value. Its starting MaxValue is never animated from,
        /// because the first call takes the immediate branch.
        /// </summary>
        float value = float.MaxValue;
        bool first_init = true;

        private PureSprite Sprite
        {
            get
            {
                if (_sprite == null)
                {
                    _sprite = this.gameObject.GetComponent<PureSprite>();
                }

                if (_sprite == null)
                {
                    Debug.LogError("Sprite font component not found");
                }

                if (_sprite != null)
                {
                    if (maxWidth == null)
                    {
                        maxWidth = _sprite.Transform.Width;
                    }
                }
                return _sprite;
            }
        }

        protected void OnEnable()
        {
        }

        void OnDisable()
        {
            first_init = true;
        }

        public void SetValue(float value, float minValue, float maxValue)
        {
            StopCoroutine("UpdateValue");
            value = Mathf.Clamp(value, minValue, maxValue);
            this.minValue = minValue; this.maxValue = maxValue;
            if (EnableSmooth && gameObject.activeInHierarchy && !first_init)
            {
                // If an animation was interrupted above, this.value holds wherever it stopped, so
                // the new animation continues from the on-screen position.
                oldValue = this.value;
                newValue = value;
                StartCoroutine("UpdateValue");
            }
            else
            {
                this.value = value;
                SetWidth(value);
                first_init = false;
            }
        }

        IEnumerator UpdateValue()
        {
            value = oldValue;
            // delta is a rate per second. For example, going from 20 to 80 gives delta = -60 / 1.1
            // ≈ -54.5, so the value rises about 54.5 per second and reaches 80 near the end of
            // SmoothTime.
            float delta = (oldValue - newValue) / SmoothTime;
            _time = Time.time;
            if (value != newValue)
            {
                while (Time.time - _time < SmoothTime)
                {
                    value -= delta * PureTimer.DeltaTime;
                    // The clamp stops a large frame step from overshooting past either endpoint.
                    value = oldValue < newValue ? Mathf.Clamp(value, oldValue, newValue) : Mathf.Clamp(value, newValue, oldValue);
                    SetWidth(value);
                    yield return null;
                }
            }
            value = newValue;
            SetWidth(newValue);
        }

        private void SetWidth(float val)
        {
            if (Sprite != null)
            {
                // The width is maxWidth times the clamped fraction; when the range is zero the
                // divisor becomes 1. For example, min 0, max 200, val 50 and maxWidth 120 give a
                // width of 30.
                Sprite.Transform.Width = maxWidth.Value * Mathf.Clamp01(((val - minValue) / (maxValue - minValue == 0 ? 1 : maxValue - minValue)));
                Sprite.Transform.UpdateTransform();
            }
        }

    }
