/*
 * Presents a crystal appearing or being reclaimed. SetupAnimationByCrystalType loads materials
 * once, releases any previous crystal, tints the effect materials with a color chosen by crystal
 * family, and parents a pooled crystal instance under CrystalRoot. For a drop, Update waits the
 * configured delay, turns on the effect group, then scales the scale group and fades the circles
 * from 0 to 1 over the prop holder's fade-in time. For a reclaim, the effect group shows at once
 * with god-ray speed reversed and emission off, and no timed animation runs. Release returns the
 * crystal to the pool and resets the state.
 */
using UnityEngine;

public class CrystalDropEffectViewController : MonoBehaviour {
    public GameObject TechLabViewPropHolderPref = null;

    public GameObject EffectGroup = null;
    public Transform CrystalRoot = null;
    public Transform ScaleGroupRoot = null;

    public GameObject ExplosionGlow = null;
    public GameObject GodRays = null;
    public GameObject ExplosionSmoke = null;
    public GameObject ParticleAlienSymbols = null;
    public GameObject Glow = null;
    public GameObject RadiusWave = null;
    public GameObject CrystalCircleIn = null;
    public GameObject CrystalCircleOut = null;

    private TechLabViewPropHolder m_propHolder = null;

    private Material m_ExplosionGlowMat = null;
    private Material m_GodRaysMat = null;
    private Material m_ExplosionSmokeMat = null;
    private Material m_ParticleAlienSymbolsMat = null;
    private Material m_GlowMat = null;
    private Material m_RadiusWaveMat = null;
    private Material m_CrystalCircleMat = null;

    private ParticleSystem m_GodRaysParticle = null;

    private int m_tintColorShaderPropID = 0;
    private int m_distantSecondColorShaderPropID = 0;
    private bool m_isInit = false;

    private Color m_mainColor = Color.white;

    private GameObject m_crystal = null;
    private CrystalType m_crystalType = CrystalType.entity_fr;

    /// <summary>
    /// The drop timeline has two phases, a wait until crystal_drop_delay and then the fade-in, and
    /// these flags mark each finished phase.
    /// </summary>
    private bool m_needPlayAnimation = false;
    private float m_currentDelayTime = 0f;
    private bool m_delayTimeIsLeft = false;

    private float m_currentDropFadeInAnimationTime = 0f;
    private bool m_dropFadeInAnimationTimeIsLeft = false;

    private void OnDisable() {
        Release();
    }

    private void Update() {
        if (m_needPlayAnimation) {
            float deltaTime = Time.deltaTime;
            // The frame that ends the delay only activates the group, and the fade-in starts on
            // the next frame.
            if (!m_delayTimeIsLeft) {
                m_currentDelayTime += deltaTime;
                if (m_currentDelayTime > ConfigConstants.crystal_drop_delay) {
                    m_delayTimeIsLeft = true;
                    EffectGroup.SetActive(true);
                }
            } else {
                if (!m_dropFadeInAnimationTimeIsLeft) {
                    m_currentDropFadeInAnimationTime += deltaTime;
                    // For example, a fade time of 0.5 with 0.25 elapsed gives 0.5. Once elapsed
                    // time passes 0.5 the value is set to exactly 1 and the animation stops.
                    if (m_currentDropFadeInAnimationTime > m_propHolder.DropFadeInAnimationTime) {
                        m_dropFadeInAnimationTimeIsLeft = true;
                        SetFadeinAnimationValue(1f);
                        m_needPlayAnimation = false;
                    } else {
                        float interporationValue = m_currentDropFadeInAnimationTime / (m_propHolder.DropFadeInAnimationTime);
                        SetFadeinAnimationValue(interporationValue);
                    }
                }
            }
        }
    }

    /// <summary>
    /// TryInit must come first, because Release and the color setup use the materials and prop
    /// holder it loads.
    /// </summary>
    public void SetupAnimationByCrystalType(CrystalType in_type, bool in_isForReclaim = false) {
        TryInit();

        Release();
        m_needPlayAnimation = true;

        m_crystalType = in_type;
        SetupTransformsByEffectType(in_isForReclaim);

        // A reclaim shows its final state directly, so only drops run the timed animation in
        // Update.
        m_needPlayAnimation = !in_isForReclaim;

        // Crystal types not listed below keep the idle color.
        Color chosenColor = m_propHolder.IdleColor;
        switch (in_type) {
            case CrystalType.entity_fr:
            case CrystalType.entity_sh:
            case CrystalType.entity_cr:
                chosenColor = m_propHolder.EntityColor;
                break;
            case CrystalType.impulse_fr:
            case CrystalType.impulse_sh:
            case CrystalType.impulse_cr:
                chosenColor = m_propHolder.ImpulseColor;
                break;
            case CrystalType.spirit_fr:
            case CrystalType.spirit_sh:
            case CrystalType.spirit_cr:
                chosenColor = m_propHolder.SpiritColor;
                break;
            case CrystalType.shadow_fr:
            case CrystalType.shadow_sh:
            case CrystalType.shadow_cr:
                chosenColor = m_propHolder.ShadowColor;
                break;
        }

        m_mainColor = chosenColor;

        m_ExplosionGlowMat.SetColor(m_tintColorShaderPropID, chosenColor);
        m_GodRaysMat.SetColor(m_tintColorShaderPropID, chosenColor);
        m_ExplosionSmokeMat.SetColor(m_tintColorShaderPropID, chosenColor);

        // Alien symbols take the chosen color as their second color, and the same color with alpha
        // scaled by Color1AlphaMultiplier as their main color.
        m_ParticleAlienSymbolsMat.SetColor(m_distantSecondColorShaderPropID, chosenColor);
        Color tmpColor = chosenColor;
        tmpColor.a *= m_propHolder.Color1AlphaMultiplier;
        m_ParticleAlienSymbolsMat.color = tmpColor;

        m_GlowMat.SetColor(m_tintColorShaderPropID, chosenColor);

        m_RadiusWaveMat.SetColor(m_tintColorShaderPropID, chosenColor);

        // The circles start fully transparent, and drops fade them in.
        SetColorForCircles(chosenColor, 0f);

        // The pool key is the crystal type name with "1". Release returns the instance under the
        // same key, so m_crystalType must still match it.
        m_crystal = ObjectsPool.instance.request_obj_instance(in_type.ToString(), "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.MapObject);
        if (m_crystal != null) {
            Transform crystalTransform = m_crystal.transform;
            crystalTransform.parent = CrystalRoot;
            crystalTransform.localPosition = Vector3.zero;
            crystalTransform.localRotation = Quaternion.identity;
            crystalTransform.localScale = Vector3.one;
            // The glow's render queue is set one below the crystal material's, so the glow draws
            // before the crystal.
            m_GlowMat.renderQueue = m_crystal.renderer.material.renderQueue - 1;
        }
    }

    public void Release() {
        if (m_crystal != null) {
            // Release also runs from OnDisable and before every setup.
            ObjectsPool.instance.disable_obj(m_crystal, m_crystalType.ToString(), "1", ObjectPrefabType.MapObject, false);
            m_crystal = null;
        }
        ResetAnimation();
    }

    private void ResetAnimation() {
        m_currentDelayTime = 0f;
        m_delayTimeIsLeft = false;

        m_currentDropFadeInAnimationTime = 0f;
        m_dropFadeInAnimationTimeIsLeft = false;
        m_needPlayAnimation = false;
        // Hides the whole effect group; SetupTransformsByEffectType turns it back on for a
        // reclaim.
        EffectGroup.SetActive(false);
    }

    private void TryInit() {
        if (m_isInit) {
            return;
        }
        m_isInit = true;

        // Runs only once. The prop holder is read from the assigned TechLabViewPropHolderPref
        // object.
        m_propHolder = TechLabViewPropHolderPref.GetComponent<TechLabViewPropHolder>();
        m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");
        m_distantSecondColorShaderPropID = Shader.PropertyToID("_Color2");
        SetupElementMaterials();

        m_GodRaysParticle = GodRays.GetComponent<ParticleSystem>();
    }

    private void SetFadeinAnimationValue(float in_value) {
        ScaleGroupRoot.localScale = Vector3.one * in_value;
        SetColorForCircles(m_mainColor, in_value);
    }

    /// <summary>
    /// The second color gets alpha × opacity, and the main color is scaled further by
    /// Color1AlphaMultiplier. For example, alpha 1, opacity 0.5 and multiplier 0.4 give 0.5 and
    /// 0.2.
    /// </summary>
    private void SetColorForCircles(Color in_color, float in_opacity) {
        in_color.a *= in_opacity;
        m_CrystalCircleMat.SetColor(m_distantSecondColorShaderPropID, in_color);

        in_color.a *= m_propHolder.Color1AlphaMultiplier;

        m_CrystalCircleMat.color = in_color;
    }

    private void SetupElementMaterials() {
        m_ExplosionGlowMat = ExplosionGlow.renderer.material;
        m_GodRaysMat = GodRays.renderer.material;
        m_ExplosionSmokeMat = ExplosionSmoke.renderer.material;
        m_ParticleAlienSymbolsMat = ParticleAlienSymbols.renderer.material;
        m_GlowMat = Glow.renderer.material;
        m_RadiusWaveMat = RadiusWave.renderer.material;
        m_CrystalCircleMat = CrystalCircleIn.renderer.material;
        // Both circle renderers share one material, so a single color update tints both.
        CrystalCircleOut.renderer.material = m_CrystalCircleMat;
    }

    private void SetupTransformsByEffectType(bool in_isForReclaim) {
        EffectGroup.SetActive(in_isForReclaim);
        ScaleGroupRoot.gameObject.SetActive(!in_isForReclaim);

        ParticleAlienSymbols.SetActive(!in_isForReclaim);
        Glow.SetActive(!in_isForReclaim);
        RadiusWave.SetActive(!in_isForReclaim);

        // A reclaim reverses the particle speed, moves the emitter to the reclaim height and sets
        // the emission rate to 0.
        m_GodRaysParticle.startSpeed = in_isForReclaim ? -m_propHolder.GodRayParticleSpeed : m_propHolder.GodRayParticleSpeed;

        Vector3 lPos = m_GodRaysParticle.transform.localPosition;
        lPos.y = in_isForReclaim ? m_propHolder.GodRayParticlePosReclaim : m_propHolder.GodRayParticlePosDrop;
        m_GodRaysParticle.transform.localPosition = lPos;

        m_GodRaysParticle.emissionRate = in_isForReclaim ? 0f : m_propHolder.GodRayParticleEmissionRateDrop;
    }
}
