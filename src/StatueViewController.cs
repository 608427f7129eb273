/*
 * On Awake, instantiates the effect-holder prefab under EffectRoot, reads the prop holder, puts
 * the glow material just before the rotating part's queue and tints the glow by StatueType. Each
 * frame RotateRoot spins about Y at RotateSpeedMultiplier times a 0 to 1 factor. The factor ramps
 * toward 1 while working and toward 0 otherwise, at WorkingRotationChangeSpeed per second. The
 * IsWorking setter starts a new ramp.
 */
using UnityEngine;

public class StatueViewController : MonoBehaviour 
{
	public enum STATUE_SIZE_ENUM
	{
		Small,
		Middle,
		Big
	}

	public GameObject 		StatueViewEffectHolderHolderObj;
	public STATUE_SIZE_ENUM StarueSize;
	public Transform		EffectRoot;

	public StatueType 		StatueType;

	public Transform		RotateRoot;
	public GameObject		RotatePart;

	private StatueViewEffectHolder	m_EffectHolder;
	private TechLabViewPropHolder	m_propHolder;

	private Material		m_GlowMat;

	private int 			m_tintColorShaderPropID;

	private bool 			m_isInit;

	private CrystalType 	m_crystalType;

	private float			m_currentRotateAngle;

	private bool 			m_isWorkingNow;
	private float 			m_currentSpeedMulByWorking;
	private bool 			m_targetReached = true;

	private void Awake()
	{
		TryInit();
	}
	
	private void Update()
	{
		float dt = Time.deltaTime;
		
		if (!m_targetReached)
		{
			// The sign picks the ramp direction.
			float speedMulChangeSpeed = m_isWorkingNow ? m_propHolder.WorkingRotationChangeSpeed : -m_propHolder.WorkingRotationChangeSpeed;
			float deltaSpeedMulChangeSpeed = dt * speedMulChangeSpeed;
			m_currentSpeedMulByWorking += deltaSpeedMulChangeSpeed;
			// Example: a change speed of 2 and dt 0.1 add 0.2 per frame, clamped to 0..1.
			m_currentSpeedMulByWorking = Mathf.Clamp01(m_currentSpeedMulByWorking);

			if ((!m_isWorkingNow && m_currentSpeedMulByWorking == 0) || (m_isWorkingNow && m_currentSpeedMulByWorking == 1))
			{
				m_targetReached = true;
			}
		}

		float rotationSpeed = m_propHolder.RotateSpeedMultiplier * m_currentSpeedMulByWorking;
		m_currentRotateAngle += dt * rotationSpeed;

		// Example: 361 wraps to 1.
		if (m_currentRotateAngle >= 360)
		{
			m_currentRotateAngle -= 360;
		}

		RotateRoot.localRotation = Quaternion.AngleAxis(m_currentRotateAngle, Vector3.up);
	}

	public bool IsWorking
	{
		set
		{
			m_isWorkingNow = value;
			// Restarts the ramp; Update stops it once the factor reaches 0 or 1.
			m_targetReached = false;
		}
	}

	private void TryInit()
	{
		if (m_isInit)
		{
			return;
		}
		m_isInit = true;

		var effectHolder = Instantiate(StatueViewEffectHolderHolderObj) as GameObject;
		effectHolder.transform.parent = EffectRoot;
		effectHolder.transform.localRotation = Quaternion.identity;
		effectHolder.transform.localScale = Vector3.one;
		effectHolder.transform.localPosition = Vector3.zero;

		m_EffectHolder = effectHolder.GetComponent<StatueViewEffectHolder>();
		// Read from the prefab referenced by the holder, not from an instantiated copy.
		m_propHolder = m_EffectHolder.TechLabViewPropHolderPref.GetComponent<TechLabViewPropHolder>();

		m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");

		SetupElementMaterials();
		SetColorByType(StatueType);
		SetupParticle();
	}

	private void SetupElementMaterials()
	{
		m_GlowMat = m_EffectHolder.Glow.renderer.material;
		// A queue one lower makes the glow render before the rotating part.
		m_GlowMat.renderQueue = RotatePart.renderer.material.renderQueue - 1;
	}

	private void SetupParticle()
	{
	}

	private void SetColorByType(StatueType in_statueType)
	{
		// Idle colour is the default for any type not listed below.
		Color colorWork = m_propHolder.IdleColor;
		switch (in_statueType)
		{
			case StatueType.Entity:
				colorWork = m_propHolder.EntityColor;
				break;
			case StatueType.Impulse:
				colorWork = m_propHolder.ImpulseColor;
				break;
			case StatueType.Spirit:
				colorWork = m_propHolder.SpiritColor;
				break;
			case StatueType.Shadow:
				colorWork = m_propHolder.ShadowColor;
				break;
		}
		m_GlowMat.SetColor(m_tintColorShaderPropID, colorWork);
	}
}
