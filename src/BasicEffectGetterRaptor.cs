/*
 * Places two blink particles and two muzzle particles at the first two anchors and flickers them
 * every 0.05 seconds. Blink size alternates between full and zero. Muzzle size alternates in the
 * opposite phase between full and 30%, and the muzzle particles also take the anchors' rotation.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BasicEffectGetterRaptor : BasicEffectGetterBase
{
    public ParticleSystem BlinkParticle;
    public ParticleSystem MuzzleParticle;

    /// <summary>
    /// Requires at least two helpers. Emits two particles into each system, rewinds it, moves them
    /// to the anchor positions and keeps their sizes as full sizes; the muzzle hide size is 30% of
    /// that, e.g. 2 becomes 0.6.
    /// </summary>
    protected override void InitImpl()
    {
        Vector3 pos0 = GetLocalPos(m_helpers[0].instancePlaceTransform);
        Vector3 pos1 = GetLocalPos(m_helpers[1].instancePlaceTransform);

        BlinkParticle.Emit(2);
        BlinkParticle.time = 0f;
        int count = BlinkParticle.GetParticles(m_BlinkParticles);
        m_BlinkParticles[0].position = pos0;
        m_BlinkParticles[1].position = pos1;
        BlinkParticle.SetParticles(m_BlinkParticles, 2);
        m_blinkParticleStartSize = m_BlinkParticles[0].size;
        

        MuzzleParticle.Emit(2);
        MuzzleParticle.time = 0f;
        int count2 = MuzzleParticle.GetParticles(m_MuzzleParticles);
        m_MuzzleParticles[0].position = pos0;
        m_MuzzleParticles[1].position = pos1;
        MuzzleParticle.SetParticles(m_MuzzleParticles, 2);
        m_muzzleParticleStartSize = m_MuzzleParticles[0].size;
        m_muzzleParticleHideSize = m_muzzleParticleStartSize * 0.3f;
    }

    public bool UnscaledDeltaTime;
    private float m_currentBlinkTime;
    const float BLINK_TIME = 0.05f;
    float m_blinkParticleStartSize = 1f;
    float m_muzzleParticleStartSize = 1f;
    float m_muzzleParticleHideSize = 1f;
    private ParticleSystem.Particle[] m_BlinkParticles = new ParticleSystem.Particle[2];
    private ParticleSystem.Particle[] m_MuzzleParticles = new ParticleSystem.Particle[2];
    bool m_blinkVisible = true;

    /// <summary>
    /// Takes the time mode from the parent BasicEffectSetter, which parents the effect under
    /// itself.
    /// </summary>
    void Start()
    {
        if (gameObject.transform.parent != null)
        {
            var setter = gameObject.transform.parent.GetComponent<BasicEffectSetter>();
            if (setter != null)
            {
                UnscaledDeltaTime = setter.UnscaledDeltaTime;
            }
        }
    }

    protected override void UpdateImpl()
    {
        if (UnscaledDeltaTime)
        {
            m_currentBlinkTime += Time.unscaledDeltaTime;
        }
        else
        {
            m_currentBlinkTime += Time.deltaTime;
        }
        if (m_currentBlinkTime > BLINK_TIME)
        {
            Vector3 pos0 = GetLocalPos(m_helpers[0].instancePlaceTransform);
            Vector3 pos1 = GetLocalPos(m_helpers[1].instancePlaceTransform);
            // Subtracting keeps the remainder, e.g. 0.07 leaves 0.02, so the timing does not
            // drift; one frame still gives at most one toggle.
            m_currentBlinkTime -= BLINK_TIME;
            if (m_blinkVisible)
            {
                m_BlinkParticles[0].position = pos0;
                m_BlinkParticles[1].position = pos1;
                m_BlinkParticles[0].size = m_BlinkParticles[1].size = m_blinkParticleStartSize;
            }
            else
            {
                m_BlinkParticles[0].size = m_BlinkParticles[1].size = 0f;
            }
            BlinkParticle.SetParticles(m_BlinkParticles, 2);
            // Flipped before the muzzle size is chosen, so the muzzle is small on ticks when the
            // blink shows and full when it hides.
            m_blinkVisible = !m_blinkVisible;

            // Particle is a struct, so these copies are edited and written back into the array
            // before SetParticles.
            var p0 = m_MuzzleParticles[0];
            var p1 = m_MuzzleParticles[1];

            p0.position = pos0;
            p1.position = pos1;

            float angle;
            Vector3 axis;
            GetRotateAxis(ref m_helpers[0].instancePlaceTransform, ref m_helpers[0].transformHierarchy, out angle, out axis);
            p0.rotation = angle;
            p0.axisOfRotation = axis;

            GetRotateAxis(ref m_helpers[1].instancePlaceTransform, ref m_helpers[1].transformHierarchy, out angle, out axis);
            p1.rotation = angle;
            p1.axisOfRotation = axis;

            float size = m_blinkVisible ? m_muzzleParticleStartSize : m_muzzleParticleHideSize;
            p1.size = size;
            p0.size = size;
            m_MuzzleParticles[0] = p0;
            m_MuzzleParticles[1] = p1;
            MuzzleParticle.SetParticles(m_MuzzleParticles, 2);
        }
    }

    /// <summary>
    /// Pausing stops the systems' own simulation after the first update, so the particles change
    /// only through SetParticles.
    /// </summary>
    protected override void StopUpdateImpl()
    {
        BlinkParticle.Pause();
        MuzzleParticle.Pause();
    }
}
