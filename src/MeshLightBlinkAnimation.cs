/*
 * Loops the mesh material's _OpacityLevel through attack, sustain, release and void phases, scaled
 * by the opacity it had at Awake. For example, with times 0.2, 0.5, 0.3 and 1, the level is full
 * by 0.2 s, holds until 0.7 s, is 0.5 at 0.85 s, and stays 0 from 1 s until the cycle restarts at
 * 2 s.
 */
using UnityEngine;

public class MeshLightBlinkAnimation : MonoBehaviour
{
    private const string SHADER_OP_PROP_NAME = "_OpacityLevel";

    public float AttackTime;
    public float SustainTime;
    public float ReleaseTime;
    public float VoidTime;

    private static int m_opacityPropID;
    private Material m_material;
    private float m_startOpacity;

//timing
    private float m_currentTime;
    private float m_SustainEndTime;
    private float m_ReleaseEndTime;
    private float m_VoidEndTime;

    private void Awake()
    {
        m_opacityPropID = Shader.PropertyToID(SHADER_OP_PROP_NAME);
        // Renderer.material gives this renderer its own material instance, so the blink leaves
        // other users of the shared material alone.
        m_material      = GetComponent<MeshRenderer>().material;

        m_startOpacity  = m_material.GetFloat(m_opacityPropID);
        
        if (m_material == null)
        {
            fxLog.Error(this, "!!! Material is Empty");
        }

        UpdateTiming();
    }

    private void UpdateTiming()
    {
        // Phase end times are cached only in Awake, so later edits to the four durations are not
        // seen.
        m_SustainEndTime = AttackTime + SustainTime;
        m_ReleaseEndTime = m_SustainEndTime + ReleaseTime;
        m_VoidEndTime = m_ReleaseEndTime + VoidTime;
    }

    private void OnEnable()
    {
        m_currentTime = 0f;
    }

    void Update()
    {
        m_currentTime += Time.smoothDeltaTime;

        float opacityLevel = 0f;
        if (m_currentTime < AttackTime)
        {
            opacityLevel = m_currentTime / AttackTime;

        }
        else if (m_currentTime < m_SustainEndTime)
        {
            opacityLevel = 1f;
        }
        else if (m_currentTime < m_ReleaseEndTime)
        {
            float pastTime = m_currentTime - m_SustainEndTime;
            opacityLevel = 1f - (pastTime / ReleaseTime);
        }
        else if (m_currentTime < m_VoidEndTime)
        {
            opacityLevel = 0f;
        }
        else
        {
            opacityLevel = 0f;
            // Time left over past the void end is dropped, so each cycle restarts exactly at zero.
            m_currentTime = 0f;
        }

        m_material.SetFloat(m_opacityPropID, opacityLevel * m_startOpacity);
    }
}
