/*
 * Drives the alpha of sprites, sprite borders, sprite fonts and FXF labels from AlphaCurve,
 * looping the curve for PulseTime seconds, or indefinitely when AlwaysAnimate is set. StartPulse
 * runs UpdateCurve as a Job. StopPulse, which also runs on disable, kills the job and applies the
 * alpha of the curve's last key. Sprite and border colors are snapshotted when a pulse starts, so
 * each frame changes only their alpha.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using PureGUI;

public class SpritePulse : MonoBehaviour
    {
        /// <summary>
        /// The time of the last key in AlphaCurve is both the loop length and the resting point, so
        /// the curve needs at least one key.
        /// </summary>
        public AnimationCurve AlphaCurve = new AnimationCurve();
        public float PulseTime = 10f;
        public exSprite[] Sprites;
        public exSpriteBorder[] Borders;
        public exSpriteFont[] Fonts;
        public PureFXFLabelWidget[] FxfFonts;
        /// <summary>
        /// When true, a pulse whose PulseTime has passed keeps running until the current curve
        /// cycle wraps. When false, it ends on the first frame after PulseTime.
        /// </summary>
        public bool FinalizeAnimation = true;

        public bool AlwaysAnimate = false;

        Job update;

        public bool Pulsing
        {
            get
            {
                return update != null && update.running;
            }
        }

        void OnDisable()
        {
            StopPulse();
        }

        public void StartPulse()
        {
            // StopPulse restores the resting alpha before the new job snapshots colors, so the
            // snapshot is taken from a settled state.
            StopPulse();
            update = new Job(UpdateCurve());
        }

        public void StopPulse()
        {
            if (update == null)
            {
                return;
            }
            JobHelper.kill_job(update);
            update = null;
            RestoreAlpha();
        }

        private void RestoreAlpha()
        {
            // RestoreAlpha sets every target to the alpha of the last key, leaving each color's
            // red, green and blue untouched.
            float timeEnd = AlphaCurve[AlphaCurve.length - 1].time;
            float alphaEnd = AlphaCurve.Evaluate(timeEnd);

            foreach (exSprite s in Sprites)
            {
                s.color = SetAlphaToColor(s.color, alphaEnd);
            }

            if (Borders != null)
            {
                foreach (exSpriteBorder b in Borders)
                {
                    b.color = SetAlphaToColor(b.color, alphaEnd);
                }
            }

            SetOpacityValueForFonts(alphaEnd);
            SetOpacityValueForFxfFonts(alphaEnd);
        }

        private void SetOpacityValueForFonts(float value)
        {
            if (Fonts == null || Fonts.Length == 0)
            {
                return;
            }

            for (int i = 0; i < Fonts.Length; i++)
            {
                Fonts[i].opacity = value;
            }
        }

        private void SetOpacityValueForFxfFonts(float value)
        {
            if (FxfFonts == null || FxfFonts.Length == 0)
            {
                return;
            }

            foreach (PureFXFLabelWidget fxfFont in FxfFonts)
            {
                FXF_Text fxfText = fxfFont.GetFXFText();
                if (fxfText == null)
                {
                    continue;
                }
                // All four FXF text colors take the same alpha.
                fxfText.FontColorTop = SetAlphaToColor(fxfText.FontColorTop, value);
                fxfText.FontColorBottom = SetAlphaToColor(fxfText.FontColorBottom, value);
                fxfText.OutlineColor = SetAlphaToColor(fxfText.OutlineColor, value);
                fxfText.ShadowColor = SetAlphaToColor(fxfText.ShadowColor, value);
            }
        }

        private Color SetAlphaToColor(Color source, float alpha)
        {
            Color result = source;
            result.a = alpha;
            return result;
        }

        IEnumerator UpdateCurve()
        {
            float length = AlphaCurve[AlphaCurve.length - 1].time;
            Dictionary<exSprite, Color> spritesColors = RememberSpriteColors();
            Dictionary<exSpriteBorder, Color> bordersColors = RememberBordersColors();
            bool complete = false;
            float rt = Time.realtimeSinceStartup;
            float t = 0;
            while (!complete)
            {
                t += PureTimer.DeltaTime;
                // PulseTime is measured in real time, while the curve position t advances by
                // PureTimer.DeltaTime.
                if (!AlwaysAnimate && rt + PulseTime < Time.realtimeSinceStartup)
                {
                    // t is wrapped every frame, so t >= length is true only on the frame where a
                    // cycle ends. For example, with length 1, a FinalizeAnimation pulse that runs
                    // past PulseTime stops on the next such wrap.
                    if (!FinalizeAnimation || t >= length)
                    {
                        t = length;
                        complete = true;
                    }
                }
                // The modulo wraps t back into the curve; for example, with length 2, a t of 2.3
                // becomes 0.3.
                t %= length;
                float alpha = AlphaCurve.Evaluate(t);
                // Using the snapshot colors keeps each sprite's own original tint and changes only
                // the alpha.
                SetAlphaValueForSprites(spritesColors, alpha);
                SetAlphaValueForBorders(bordersColors, alpha);
                SetOpacityValueForFonts(alpha);
                SetOpacityValueForFxfFonts(alpha);
                yield return null;
            }
            RestoreAlpha();
        }

        private Dictionary<exSprite, Color> RememberSpriteColors()
        {
            Dictionary<exSprite, Color> result = new Dictionary<exSprite, Color>();
            if (Sprites == null || Sprites.Length == 0)
            {
                return result;
            }
            foreach (exSprite s in Sprites)
            {
                // Dictionary.Add throws if the same sprite appears twice in Sprites.
                result.Add(s, s.color);
            }
            return result;
        }

        private Dictionary<exSpriteBorder, Color> RememberBordersColors()
        {
            Dictionary<exSpriteBorder, Color> result = new Dictionary<exSpriteBorder, Color>();
            if (Borders == null || Borders.Length == 0)
            {
                return result;
            }
            foreach (exSpriteBorder s in Borders)
            {
                result.Add(s, s.color);
            }
            return result;
        }

        /// <summary>
        /// This overload gives every sprite the single color c with the given alpha, instead of
        /// each sprite's remembered color.
        /// </summary>
        private void SetAlphaValueForSprites(Color c, float alpha)
        {
            if (Sprites == null || Sprites.Length == 0)
            {
                return;
            }
            foreach (exSprite s in Sprites)
            {
                s.color = SetAlphaToColor(c, alpha);
            }
        }

        private void SetAlphaValueForSprites(Dictionary<exSprite, Color> colors, float alpha)
        {
            if (Sprites == null || Sprites.Length == 0)
            {
                return;
            }
            foreach (exSprite s in Sprites)
            {
                // The lookup expects every sprite now in Sprites to have been snapshotted; a
                // sprite added after the pulse started raises KeyNotFoundException.
                s.color = SetAlphaToColor(colors[s], alpha);
            }
        }

        private void SetAlphaValueForBorders(Color c, float alpha)
        {
            if (Borders == null || Borders.Length == 0)
            {
                return;
            }
            foreach (exSpriteBorder s in Borders)
            {
                s.color = SetAlphaToColor(c, alpha);
            }
        }

        private void SetAlphaValueForBorders(Dictionary<exSpriteBorder, Color> colors, float alpha)
        {
            if (Borders == null || Borders.Length == 0)
            {
                return;
            }
            foreach (exSpriteBorder s in Borders)
            {
                s.color = SetAlphaToColor(colors[s], alpha);
            }
        }
    }
