/*
 * Fades an arrow's material alpha in or out at FADE_SPEED per second, so 1.5 gives a full fade in
 * about 0.67 s. During fades the material uses a blend shader. A finished fade-in switches to the
 * solid shader, and a finished fade-out deactivates the object. Both shaders are looked up once
 * and shared by all instances, and the material is fetched lazily so any public call or OnDisable
 * may come first.
 */
using UnityEngine;

public class UpgradeArrowView : MonoBehaviour {
    private const float FADE_SPEED = 1.5f;
    private const string BLEND_SHADER_NAME = "FXGL/UnlitMainColoredBlend(t)";
    private const string SOLID_SHADER_NAME = "FXGL/UnlitMain(s+4)";

    private Material m_material;
    private bool m_isInit;
    private float m_currentAlpha = 1;

    private FADE_STATE_ENUM m_currentFadeState;
    private static Shader m_blendShader;
    private static Shader m_solidShader;

    public enum FADE_STATE_ENUM {
        NONE,
        FADE_IN,
        FADE_OUT,
    }

    private static bool m_isShaderInited = false;
    /// <summary>
    /// Leaves the material opaque white whenever the object is disabled, including right after a
    /// finished fade-out.
    /// </summary>
    private void OnDisable() {
        TryInit();
        m_material.color = Color.white;
    }

    private void TryInit() {
        if (m_isInit) {
            return;
        }
        m_isInit = true;
        m_material = gameObject.renderer.material;
        if (!m_isShaderInited) {
            m_isShaderInited = true;
            m_blendShader = Shader.Find(BLEND_SHADER_NAME);
            m_solidShader = Shader.Find(SOLID_SHADER_NAME);
        }
    }

    /// <summary>
    /// Activates the object so Update runs again; alpha continues from its current value rather
    /// than restarting.
    /// </summary>
    public void FadeIn() {
        TryInit();
        m_material.shader = m_blendShader;
        m_currentFadeState = FADE_STATE_ENUM.FADE_IN;
        gameObject.SetActive(true);
    }

    public void FadeOut() {
        TryInit();
        m_material.shader = m_blendShader;
        m_currentFadeState = FADE_STATE_ENUM.FADE_OUT;
    }

    /// <summary>
    /// Setting alpha to 0 makes a later FadeIn start from fully transparent.
    /// </summary>
    public void SetFullTransparency() {
        TryInit();
        gameObject.SetActive(false);
        m_material.shader = m_blendShader;
        m_currentAlpha = 0;
        m_material.color = new Color(1, 1, 1, 0);
    }

    private void Update() {
        if (m_currentFadeState != FADE_STATE_ENUM.NONE) {
            float delta = Time.deltaTime * FADE_SPEED;
            switch (m_currentFadeState) {
                case FADE_STATE_ENUM.FADE_IN:
                    m_currentAlpha += delta;
                    if (m_currentAlpha >= 1) {
                        m_currentFadeState = FADE_STATE_ENUM.NONE;
                        m_currentAlpha = 1;
                        m_material.shader = m_solidShader;
                    }
                    break;
                case FADE_STATE_ENUM.FADE_OUT:
                    m_currentAlpha -= delta;
                    if (m_currentAlpha <= 0) {
                        m_currentFadeState = FADE_STATE_ENUM.NONE;
                        m_currentAlpha = 0;
                        gameObject.SetActive(false);
                    }
                    break;
            }
            // Color stays white and only alpha changes, written every frame while a fade is
            // running.
            m_material.color = new Color(1, 1, 1, m_currentAlpha);
        }
    }
}
