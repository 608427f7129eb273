/*
 * Runs four looping coroutines that animate separate sprites: a set of lines that scrolls and
 * wraps, a band that sweeps down the view with jitter and then hides for a random pause, an icon
 * that jitters and flickers, and a noise layer re-rolled every frame. Each nested config class
 * holds one sprite plus the random ranges its coroutine reads on every pass. The coroutines share
 * no state with one another. OnEnable starts all four and OnDisable stops them, so each run begins
 * again from its local starting values.
 */
using System.Collections;
using UnityEngine;
using PureGUI;

public class NPCEffect : MonoBehaviour
{
    [System.Serializable]
    public class LinesEffectConfig
    {
        public PureResourceSprite Lines;
        public float Speed = 1;
        public int LimitY = 10;
    }

    [System.Serializable]
    public class LinesNoiseEffectConfig
    {
        public PureResourceSprite LinesNoise;
        public float AlphaMin = 0.2f;
        public float AlphaMax = 0.5f;
        public float SpeedMin = 2;
        public float SpeedMax = 10;
        public float MaxOffset = 4;
        public float StartPosMin = 0f;
        public float StartPosMax = 60;
        public float EndPosMin = 70;
        public float EndPosMax = 114;
        public float PauseMin = 1f;
        public float PauseMax = 3;
    }

    [System.Serializable]
    public class IconEffectConfig
    {
        public PureResourceSprite Icon;
        public float AlphaMin = 0.2f;
        public float AlphaMax = 0.5f;
        public float AlphaTimeStep = 0.2f;
        public float PauseMin = 0.2f;
        public float PauseMax = 1.5f;
        public float MaxOffset = 4;
    }

    [System.Serializable]
    public class NoiseEffectConfig
    {
        public PureResourceSprite Noise;
        public float AlphaMin = 0.2f;
        public float AlphaMax = 0.5f;
        public float MaxOffset = 2;
    }

    public LinesEffectConfig LinesEffect;

    public LinesNoiseEffectConfig LinesNoiseEffect;

    public IconEffectConfig IconEffect;

    public NoiseEffectConfig NoiseEffect;

    protected void OnEnable()
    {
        // Each coroutine reads its sprite's current color, and the sweep reads its current height,
        // only when it starts, so re-enabling captures whatever values were left at that moment.
        StartCoroutine("UpdateLinesEffect");
        StartCoroutine("UpdateLinesNoiseEffect");
        StartCoroutine("UpdateIconEffect");
        StartCoroutine("UpdateNoiseEffect");
    }

    protected void OnDisable()
    {
        StopAllCoroutines();
    }

    private IEnumerator UpdateLinesEffect()
    {
        float linesY = 0;
        while (true)
        {
            linesY += PureTimer.DeltaTime * LinesEffect.Speed;
            // The modulo wraps the scroll position into 0..LimitY; with Speed 1 and LimitY 10,
            // after 10.5 seconds Y is 0.5.
            linesY %= LinesEffect.LimitY;
            LinesEffect.Lines.Transform.Y = linesY;
            yield return null;
        }
    }

    private IEnumerator UpdateLinesNoiseEffect()
    {
        // The color is copied once so that only its alpha changes later. sizeY is the baseline
        // height that each frame's jitter is added to.
        Color color = LinesNoiseEffect.LinesNoise.Color;
        float offset = 0;
        float offsetY = 0;
        float sizeY = LinesNoiseEffect.LinesNoise.Transform.Height;
        while (true)
        {
            /// random params
            float speed = Random.Range(LinesNoiseEffect.SpeedMin, LinesNoiseEffect.SpeedMax);
            float startPos = Random.Range(LinesNoiseEffect.StartPosMin, LinesNoiseEffect.StartPosMax);
            float endPos = Random.Range(LinesNoiseEffect.EndPosMin, LinesNoiseEffect.EndPosMax);
            offsetY = startPos;
            // The band moves by speed units per second from startPos until it passes endPos. With
            // the default ranges it always travels at least 10 units, because starts are at most
            // 60 and ends at least 70. With start 30, end 90 and speed 5, the sweep takes about 12
            // seconds.
            while (offsetY < endPos)
            {
                offset = Random.Range(-LinesNoiseEffect.MaxOffset, LinesNoiseEffect.MaxOffset);
                color.a = Random.Range(LinesNoiseEffect.AlphaMin, LinesNoiseEffect.AlphaMax);
                LinesNoiseEffect.LinesNoise.Transform.X = offset;
                LinesNoiseEffect.LinesNoise.Color = color;
                // The same random offset that shifts X also changes the height, so the band
                // stretches or shrinks by up to ±MaxOffset.
                LinesNoiseEffect.LinesNoise.Transform.Height = sizeY + offset;
                offsetY += PureTimer.DeltaTime * speed;
                LinesNoiseEffect.LinesNoise.Transform.Y = offsetY;
                yield return null;
            }
            LinesNoiseEffect.LinesNoise.Active = false;
            float pause = Random.Range(LinesNoiseEffect.PauseMin, LinesNoiseEffect.PauseMax);
            // Waiting on the nested coroutine means the band stays hidden for the whole pause and
            // is shown again only when the pause ends.
            yield return StartCoroutine(PureTimer.Wait(pause));
            LinesNoiseEffect.LinesNoise.Active = true;
        }
    }

    private IEnumerator UpdateIconEffect()
    {
        Color iconColor = IconEffect.Icon.Color;
        float offset = 0;
        while (true)
        {
            // set offsets
            offset = Random.Range(-IconEffect.MaxOffset, IconEffect.MaxOffset);
            iconColor.a = Random.Range(IconEffect.AlphaMin, IconEffect.AlphaMax);
            IconEffect.Icon.Transform.X = offset;
            IconEffect.Icon.Color = iconColor;

            // The icon's position is held for a random span measured in real time. During that
            // span the alpha is re-rolled every AlphaTimeStep, so a 1 second span with a 0.2 step
            // gives about five alpha changes.
            float wait = Time.realtimeSinceStartup + Random.Range(IconEffect.PauseMin, IconEffect.PauseMax);
            while (Time.realtimeSinceStartup < wait)
            {
                iconColor.a = Random.Range(IconEffect.AlphaMin, IconEffect.AlphaMax);
                IconEffect.Icon.Color = iconColor;
                yield return StartCoroutine(PureTimer.Wait(IconEffect.AlphaTimeStep));
            }
        }
    }

    private IEnumerator UpdateNoiseEffect()
    {
        Color iconColor = NoiseEffect.Noise.Color;
        float offsetX = 0;
        float offsetY = 0;
        while (true)
        {
            // The offset on both axes and the alpha are re-rolled every frame, with no smoothing
            // between frames.
            offsetX = Random.Range(-NoiseEffect.MaxOffset, NoiseEffect.MaxOffset);
            offsetY = Random.Range(-NoiseEffect.MaxOffset, NoiseEffect.MaxOffset);
            iconColor.a = Random.Range(NoiseEffect.AlphaMin, NoiseEffect.AlphaMax);
            NoiseEffect.Noise.Transform.X = offsetX;
            NoiseEffect.Noise.Transform.Y = offsetY;
            NoiseEffect.Noise.Color = iconColor;
            yield return null;
        }
    }
}
