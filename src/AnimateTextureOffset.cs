using UnityEngine;

/// <summary>
/// Scrolls a horizontal sprite strip by stepping the texture offset, and blinks by toggling the
/// scale between the start scale and a scaled copy.
/// </summary>
public class AnimateTextureOffset : MonoBehaviour {
    public int ImageCount;
    public float LoopSpeedInSecond;
    public float BlinkSpeedInSecond;
    public float BlinkSizeScale;

    float m_stepOffset = 1f;
    float m_oneStepTime = 1f;
    private Vector3 m_startScale;
    private Vector3 m_blinkScale;
    private Material m_material;
    private float m_currentSequenceTime;
    private float m_currentBlinkTime;
    private bool m_scaleState;

    private bool m_usePureTimer;

    void Awake()
    {
        m_material = renderer.material;
        // With ImageCount of 4, each frame is 0.25 of the texture width and, for a 2 second loop,
        // lasts 0.5 seconds. ImageCount must be non-zero.
        m_stepOffset = 1f / ImageCount;
        m_oneStepTime = LoopSpeedInSecond / ImageCount;
        m_startScale = transform.localScale;
        m_blinkScale = m_startScale * BlinkSizeScale;
    }

    // Unity fires OnEnable when the object is enabled, and OnDisable if you disable it. In Unity, deactive means disable
    protected void OnEnable()
    {
        m_usePureTimer = false;

        if (MonoSingleton<App>.isInstantinated)
        {
            if (MonoSingleton<App>.get.AppState == AppState.Builder
                || MonoSingleton<App>.get.AppState == AppState.Visit)
            {
                m_usePureTimer = true;
            }
        }
    }

    void Update()
    {
        // In builder and visit states the pure GUI timer drives the animation instead of Unity
        // time.
        float dt = m_usePureTimer ? PureGUI.PureTimer.DeltaTime : Time.deltaTime;

        m_currentSequenceTime += dt;
        if (m_currentSequenceTime > LoopSpeedInSecond)
        {
            //whole loop is complte, reset time
            m_currentSequenceTime -= LoopSpeedInSecond;
        }

        // we need to find how many step we already cross, in x dir
        float offset = m_stepOffset * Mathf.Floor((m_currentSequenceTime / m_oneStepTime));

        m_material.mainTextureOffset = new Vector2(offset, 0);

        //-----blink with sprite scaling-----
        m_currentBlinkTime += dt;
        // Subtracting the period rather than zeroing keeps leftover time, so the blink rate does
        // not drift with frame length.
        if (m_currentBlinkTime > BlinkSpeedInSecond)
        {
            m_currentBlinkTime -= BlinkSpeedInSecond;
            m_scaleState = !m_scaleState;
            transform.localScale = m_scaleState ? m_startScale : m_blinkScale;
        }
    }
}
