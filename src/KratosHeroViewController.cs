/*
 * Shows a hero's wrath state: it recolours the skin and highlight materials, and grows or shrinks
 * arm shields and a camera-facing halo. SetWrathState switches the state and the colours at once.
 * Update then moves a shared 0-to-1 shield value toward the new state, and SetEffectValue turns
 * that value into object visibility, scale and halo alpha. TryInit must run before the materials
 * or transforms are used, so both Update and SetWrathState call it first.
 */
using UnityEngine;

public class KratosHeroViewController : DefenceBuildingEffectControllerBase
{
	public Color HeroSkinWrathRimColor;

	public Color HiglightWrathColor;

	public Color HiglightNormalColor;

	public GameObject ArmShieldObjLeft;

	public GameObject ArmShieldObjRight;

	public GameObject ArmEnergyShieldObjLeft;

	public GameObject ArmEnergyShieldObjRight;

	public GameObject OreolShieldObj;

	public GameObject HeroSkinObject;

	public GameObject Higlight;

	public AnimationCurve LocalShieldScaleCurveX;

	public AnimationCurve LocalShieldScaleCurveZ;

	/// <summary>
	/// Shield value change per second. At 0.5, a full grow or shrink takes 2 seconds.
	/// </summary>
	public float ShildScaleSpeedInSecond = 0.5f;

	private Material m_HeroSkinMat;

	private Material m_HiglightMat;

	private Material m_OreolShieldMat;

	private Transform m_armShieldTransformLeft;

	private Transform m_armShieldTransformRight;

	private Transform m_oreolShieldTransform;

	private int m_tintColorShaderPropID;

	private Transform m_cameraTransform;

	private bool m_isInit;

	private bool m_wrathStateEnable;

	private bool m_setupForPureRender;

	private float m_currentShieldValue;

	private bool m_effectObjectEnable;

	/// <summary>
	/// Shared by all instances, so successive wrath activations alternate between the two sounds.
	/// </summary>
	private static bool ActiveFirstSound = true;

	private const string KRATOS_SPEC_SOUND_01 = "2000.activation";

	private const string KRATOS_SPEC_SOUND_02 = "2200.activation";

	private void OnEnable()
	{
		// Flips the flag so that SetWrathState sees a change and applies the previous state again.
		// If the flag was false, it becomes true and SetWrathState(false) restores normal colours.
		// If it was true, wrath colours and a sound are applied again.
		m_wrathStateEnable = !m_wrathStateEnable;
		SetWrathState(!m_wrathStateEnable);
	}

	private void OnDisable()
	{
		SetWrathState(false);
		m_setupForPureRender = false;
	}

	private void Update()
	{
		TryInit();
		float deltaTime = Time.deltaTime;
		float shieldValue = m_currentShieldValue;
		// Steps the shield value toward 1 in wrath and toward 0 otherwise, clamped to that range.
		if (m_wrathStateEnable)
		{
			shieldValue += deltaTime * ShildScaleSpeedInSecond;
			if (shieldValue > 1f)
			{
				shieldValue = 1f;
			}
		}
		else
		{
			shieldValue -= deltaTime * ShildScaleSpeedInSecond;
			if (shieldValue < 0f)
			{
				shieldValue = 0f;
			}
		}
		SetEffectValue(shieldValue);
		if (m_effectObjectEnable)
		{
			m_oreolShieldTransform.LookAt(m_cameraTransform);
		}
	}

	/// <summary>
	/// Acts only when the value changes. Effect objects show when the value rises above 0 and hide
	/// when it reaches 0 or below. While shown, the arm shields scale by the two curves, and the
	/// halo alpha takes the X curve value.
	/// </summary>
	private void SetEffectValue(float in_value)
	{
		if (m_currentShieldValue != in_value)
		{
			m_currentShieldValue = in_value;
			if (!m_effectObjectEnable && in_value > 0f)
			{
				SetActiveForEffectObjects(true);
			}
			if (m_effectObjectEnable && in_value <= 0f)
			{
				SetActiveForEffectObjects(false);
			}
			if (m_effectObjectEnable)
			{
				float scaleX = LocalShieldScaleCurveX.Evaluate(in_value);
				Vector3 localScale = new Vector3(scaleX, 1f, LocalShieldScaleCurveZ.Evaluate(in_value));
				m_armShieldTransformLeft.localScale = localScale;
				m_armShieldTransformRight.localScale = localScale;
				Color color = HeroSkinWrathRimColor;
				color.a = scaleX;
				m_OreolShieldMat.SetColor(m_tintColorShaderPropID, color);
			}
		}
	}

	private void SetActiveForEffectObjects(bool in_isActive)
	{
		m_effectObjectEnable = in_isActive;
		ArmShieldObjLeft.SetActive(in_isActive);
		ArmShieldObjRight.SetActive(in_isActive);
		OreolShieldObj.SetActive(in_isActive);
	}

	public void SetWrathState(bool in_wrathStateEnable)
	{
		if (m_wrathStateEnable != in_wrathStateEnable)
		{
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
				// Normal state: the skin colour is white with zero alpha.
				Color color = new Color(1f, 1f, 1f, 0f);
				m_HeroSkinMat.color = color;
				m_HiglightMat.SetColor(m_tintColorShaderPropID, HiglightNormalColor);
			}
		}
	}

	/// <summary>
	/// Jumps the shield straight to full or empty, with no ramp. Sounds are muted while
	/// m_setupForPureRender is set, which OnDisable clears.
	/// </summary>
	public void SetWrathStateForPureRender(bool in_wrathStateEnable)
	{
		ArmEnergyShieldObjLeft.GetComponent<LendBridgePlainRender>().SetUpdateTimerUsageSource(true);
		ArmEnergyShieldObjRight.GetComponent<LendBridgePlainRender>().SetUpdateTimerUsageSource(true);
		m_setupForPureRender = true;
		SetupPureCamera();
		SetWrathState(in_wrathStateEnable);
		if (in_wrathStateEnable)
		{
			SetEffectValue(1f);
		}
		else
		{
			SetEffectValue(0f);
		}
	}

	public void SetupPureCamera()
	{
		if (PureGUI.PureCamera.IsInstantiated)
		{
			m_cameraTransform = PureGUI.PureCamera.Instance.camera.transform;
		}
	}

	/// <summary>
	/// Runs only once. It takes the main game camera if that singleton exists, otherwise the first
	/// camera in the scene, and starts with the effect objects hidden.
	/// </summary>
	private void TryInit()
	{
		if (m_isInit)
		{
			return;
		}
		m_isInit = true;
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			m_cameraTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
		}
		else
		{
			m_cameraTransform = Camera.allCameras[0].transform;
		}
		m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");
		SetupMaterials();
		m_armShieldTransformLeft = ArmShieldObjLeft.transform;
		m_armShieldTransformRight = ArmShieldObjRight.transform;
		m_oreolShieldTransform = OreolShieldObj.transform;
		SetActiveForEffectObjects(false);
	}

	/// <summary>
	/// Uses renderer.material, so colour changes apply to per-object material instances.
	/// </summary>
	private void SetupMaterials()
	{
		m_HeroSkinMat = HeroSkinObject.renderer.material;
		m_HiglightMat = Higlight.renderer.material;
		m_OreolShieldMat = OreolShieldObj.renderer.material;
	}

	private void Play3DSound()
	{
		if (!m_setupForPureRender && MasterAudioConstants.SoundsEnabled())
		{
			ActiveFirstSound = !ActiveFirstSound;
			MasterAudio.PlaySound3DAtTransformAndForget(ActiveFirstSound ? "2000.activation" : "2200.activation", base.transform);
		}
	}
}
