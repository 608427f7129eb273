/*
 * Drives the hero's visual state with two effects. A wrath mode recolours the skin and highlight
 * materials, toggles the afterburn and flash objects and plays an alternating sound. A gun glow
 * warms while per-attack strobes are on and cools otherwise. Materials and the tint property id
 * are fetched lazily by TryInit, which Update and SetWrathState both call before touching them.
 */
using UnityEngine;

public class AtlasHeroViewController : DefenceBuildingEffectControllerBase
{
    private const string ATLAS_SPEC_SOUND_01 = "2000.activation";
    private const string ATLAS_SPEC_SOUND_02 = "2200.activation";

    #region End Game Parameters
    public Color HeroSkinWrathRimColor;
    public Color GunBurnNormalRimColor;
    public Color HiglightWrathColor;
    public Color HiglightNormalColor;
    public float GunWarmAttackSpeed = 1f;
    public float GunWarmReleaseSpeed = 0.2f; 
    public GameObject HeroSkinObject;
    public GameObject EngineAfterburn;
    public GameObject GunBurn;
    public GameObject Higlight;
    public GameObject WrathFlash;
    #endregion End Of Parameters

    private Material m_HeroSkinMat;
    private Material m_GunBurnMat;
    private Material m_HiglightMat;
    private int m_tintColorShaderPropID;

    private bool m_isInit;
    private bool m_wrathStateEnable;
    private bool m_setupForPureRender;
    private bool m_isGunBurnWarming;

    private float m_currentGunBurnWarmingValue;

    /// <summary>
    /// Shared by all instances, so consecutive wrath activations on any hero alternate between the
    /// two sounds.
    /// </summary>
    private static bool ActiveFirstSound = true;

    void OnEnable() 
    {
        // Flipping the flag first makes SetWrathState see a different value, so its guard is
        // bypassed and the previous state is reapplied in full, TryInit included. Example: false
        // becomes true, then SetWrathState(false) sets the normal colours and hides the afterburn.
        // That init is what lets the following ForceSetGunBurnWarmingValue use the gun material.
        m_wrathStateEnable = !m_wrathStateEnable;
        // update HeroSkinMat tint color
        SetWrathState(!m_wrathStateEnable);
        // update GunBurnMat tint color
        ForceSetGunBurnWarmingValue(0.0f);
    }

    void OnDisable() 
    {
        // update HeroSkinMat tint color
        SetWrathState(false);
        // Cleared so wrath sounds play again after the next enable, unless
        // SetWrathStateForePureRender is called again.
        m_setupForPureRender = false;
    }

    void Update() 
    {
        TryInit();
        float currentDelta = Time.deltaTime;

        // Warms toward 1 at GunWarmAttackSpeed per second and cools toward 0 at
        // GunWarmReleaseSpeed; with the defaults 1 and 0.2, a full warm takes 1 s and a full cool
        // 5 s.
        float gunBurnValue = m_currentGunBurnWarmingValue;
        // update GunBurnMat tint color
        if (m_isGunBurnWarming)
        {
            gunBurnValue += currentDelta * GunWarmAttackSpeed;
            if (gunBurnValue > 1f)
            {
                gunBurnValue = 1f;
            }
        }
        else
        {
            gunBurnValue -= currentDelta * GunWarmReleaseSpeed;
            if (gunBurnValue < 0f)
            {
                gunBurnValue = 0f;
            }
        }

        SetGunBurnWarmingValue(gunBurnValue);
    }

    /// <summary>
    /// Skips the material write when the value is unchanged, as it is every frame while resting at
    /// 0 or 1.
    /// </summary>
    public void SetGunBurnWarmingValue(float in_value)
    {
        if (m_currentGunBurnWarmingValue == in_value)
        {
            return;
        }
        ForceSetGunBurnWarmingValue(in_value);
    }

    public void ForceSetGunBurnWarmingValue(float in_value)
    {
        m_currentGunBurnWarmingValue = in_value;
        // 0 gives black and 1 the full normal rim colour; 0.5 gives half of each RGB channel.
        Color rimColor = Color.Lerp(Color.black, GunBurnNormalRimColor, in_value);
        m_GunBurnMat.SetColor(m_tintColorShaderPropID, rimColor);
    }

    public void SetWrathState(bool in_wrathStateEnable)
    {
        if (m_wrathStateEnable == in_wrathStateEnable)
        {
            return;
        }
        
        m_wrathStateEnable = in_wrathStateEnable;
        TryInit();

        if (m_wrathStateEnable)
        {
            Play3DSound();
            m_HeroSkinMat.color = HeroSkinWrathRimColor;
            m_HiglightMat.SetColor(m_tintColorShaderPropID, HiglightWrathColor);
        }
        else
        {
            // White with zero alpha, used as the neutral skin colour outside wrath.
            Color nullColor = new Color(1f, 1f, 1f, 0f);
            m_HeroSkinMat.color = nullColor;
            m_HiglightMat.SetColor(m_tintColorShaderPropID, HiglightNormalColor);
        }

        EngineAfterburn.SetActive(m_wrathStateEnable);
        WrathFlash.SetActive(m_wrathStateEnable);
    }

    private void TryInit()
    {
        if (m_isInit)
        {
            return;
        }

        m_isInit = true;
        m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");
        SetupMaterials();
    }

    private void SetupMaterials()
    {
        m_HeroSkinMat = HeroSkinObject.renderer.material;
        m_GunBurnMat = GunBurn.renderer.material;
        m_HiglightMat = Higlight.renderer.material;
    }

    public override void AttackTransformStrobe(STROBE_TYPE_ENUM in_strobeType, bool in_isOnDisable)
    {
        switch (in_strobeType)
        {
            case STROBE_TYPE_ENUM.EveryAttack:
            {
                // The gun warms while a per-attack strobe is on and cools once it is disabled.
                m_isGunBurnWarming = !in_isOnDisable;
                break;
            }
        }
    }

    /// <summary>
    /// Marks the hero as set up for the pure render, so Play3DSound stays silent until OnDisable
    /// clears the mark.
    /// </summary>
    public void SetWrathStateForePureRender(bool in_wrathStateEnable)
    {
        m_setupForPureRender = true;
        SetWrathState(in_wrathStateEnable);
    }

    private void Play3DSound()
    {
        if (m_setupForPureRender)
        {
            return;
        }
        if (!MasterAudioConstants.SoundsEnabled())
        {
            return;
        }
        ActiveFirstSound = !ActiveFirstSound;
        MasterAudio.PlaySound3DAtTransformAndForget(ActiveFirstSound ? ATLAS_SPEC_SOUND_01 : ATLAS_SPEC_SOUND_02,
            transform);
    }
}
