/*
 * Plays a tap effect whose ground plates, light ray, rotating rings, icon and optional badge
 * widget are all driven by curves read at jobTime / EffectBaseTime. A Job coroutine started on
 * each enable advances the time and wraps it from LoopEndTime back toward LoopStartTime until
 * LoopCount wraps have happened. After that, time runs on through the rest of the curves.
 * SetupBadgeWidget attaches a GUI badge under the icon group and derives LoopCount from a period
 * in milliseconds. Disabling kills the job, resets the loop counter and destroys the badge.
 */
using System.Collections;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class PerkTapUsageAnimation : MonoBehaviour
{
	public float EffectBaseTime;

	public float LoopStartTime;

	public float LoopEndTime;

	public Color MainColor;

	public GameObject[] PlaneObjects;

	public GameObject RayPointObj;

	public GameObject RayLightObj;

	public GameObject OuterRingObj;

	public GameObject InearRingObj;

	public GameObject IconObj;

	public GameObject IconGroupObj;

	public AnimationCurve LightPlaneScaleCurve;

	public AnimationCurve GroundPlanePosOffsetCurve;

	public AnimationCurve GroundPlaneFadeCurve;

	public AnimationCurve AirFadeCurve;

	public AnimationCurve IconFadeCurve;

	public float OuterRingRotationSpeed;

	public float InearRingRotationSpeed;

	public int LoopCount = 3;

	public bool UnscaledDeltaTime;

	private bool m_isInited;

	/// <summary>
	/// Counts how many times jobTime has been wrapped back; reset to 0 on disable.
	/// </summary>
	private int m_currentloop;

	private Job m_animationJob;

	private List<Material> m_plate_MaterialList;

	private Material m_ray_Material;

	private Material m_rotatedRing_Material;

	private Material m_icon_Material;

	private Color m_startColor;

	private int m_colorShaderID;

	private List<Transform> m_plate_TransformList;

	private Transform m_iconGroupTransform;

	private Transform m_outerRingTransform;

	private Transform m_inearRingTransform;

	private Transform m_rayTransform;

	private List<Vector3> m_startPlateOffsetsList;

	private PureSprite m_bageBackImage;

	private PureSprite m_bageIconImage;

	private BadgeWidget m_bageRootWidget;

	private Vector3 m_bageRootWidgetStartScale;

	/// <summary>
	/// OnEnable runs before Start on activation, so this check normally finds initialisation
	/// already done.
	/// </summary>
	private void Start()
	{
		if (!m_isInited)
		{
			InitStartValues();
		}
	}

	private void OnEnable()
	{
		if (!m_isInited)
		{
			InitStartValues();
		}
		// Each enable starts a new job with jobTime back at 0.
		m_animationJob = new Job(AnimationRoutine());
	}

	private void OnDisable()
	{
		if (m_animationJob != null && m_animationJob.running)
		{
			m_animationJob.kill();
		}
		m_currentloop = 0;
		if (m_bageRootWidget != null)
		{
			// The field keeps its reference, but after destruction Unity's null comparison treats
			// it as null, so the badge branches in the routine are skipped.
			UnityEngine.Object.Destroy(m_bageRootWidget.gameObject);
		}
	}

	/// <summary>
	/// Parents the badge under IconGroupObj, puts it on the same layer and zeroes its sprite alphas
	/// so the effect fades it in. MainColor takes the icon sprite's RGB while keeping its own
	/// alpha.
	/// </summary>
	public void SetupBadgeWidget(BadgeWidget in_BageRootWidget, float in_period)
	{
		if (in_BageRootWidget != null)
		{
			in_BageRootWidget.Transform.PositionXY = new Vector2(0f, 0f);
			in_BageRootWidget.Transform.UpdateTransform();
			in_BageRootWidget.transform.parent = IconGroupObj.transform;
			in_BageRootWidget.transform.localPosition = Vector3.zero;
			in_BageRootWidget.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			// The 0.01 scale brings GUI units down to world size; this scale is stored as the base
			// that IconFadeCurve multiplies each frame.
			in_BageRootWidget.transform.localScale = new Vector3(0.01f, 0.01f, 0.25f);
			m_bageRootWidgetStartScale = in_BageRootWidget.transform.localScale;
			ObjectLayer.SetLayerForObject(in_BageRootWidget.transform.gameObject, IconGroupObj.layer, true);
			m_bageRootWidget = in_BageRootWidget;
			m_bageBackImage = in_BageRootWidget.BackSprite;
			m_bageIconImage = in_BageRootWidget.ImageSprite;
			Color color = m_bageBackImage.Color;
			color.a = 0f;
			m_bageBackImage.Color = color;
			float mainAlpha = MainColor.a;
			MainColor = m_bageIconImage.Color;
			MainColor.a = mainAlpha;
			color = m_bageIconImage.Color;
			color.a = 0f;
			m_bageIconImage.Color = color;
			// in_period is in milliseconds. For example, a period of 5000 with EffectBaseTime 3
			// leaves 2 s extra; with loop times 1 and 2, that is 2 loops, so LoopCount becomes 1 +
			// 2 = 3. No extra time leaves LoopCount at 1.
			float extraTime = in_period / 1000f - EffectBaseTime;
			LoopCount = 1;
			if (extraTime > 0f)
			{
				float loopLength = LoopEndTime - LoopStartTime;
				float loops = extraTime / loopLength;
				LoopCount += (int)Mathf.Ceil(loops);
			}
		}
	}

	private IEnumerator AnimationRoutine()
	{
		float jobTime = 0f;
		Vector3 newScale = Vector3.one;
		while (true)
		{
			float deltaTime;
			Camera camera;
			if (UnscaledDeltaTime)
			{
				deltaTime = Time.unscaledDeltaTime;
				camera = PureCamera.Renderer3DLayer.camera;
			}
			else
			{
				deltaTime = Time.smoothDeltaTime;
				camera = MonoSingleton<GameCamera>.get.viewControl.mainCamera;
			}
			m_iconGroupTransform.LookAt(m_iconGroupTransform.position + camera.transform.rotation * Vector3.back, camera.transform.rotation * Vector3.up);
			jobTime += deltaTime;
			m_inearRingTransform.Rotate(Vector3.forward, deltaTime * InearRingRotationSpeed, Space.Self);
			m_outerRingTransform.Rotate(Vector3.forward, deltaTime * OuterRingRotationSpeed, Space.Self);
			// At most one wrap per frame. With LoopStartTime 1 and LoopEndTime 2, a jobTime of
			// 2.05 becomes 1.05.
			if (m_currentloop < LoopCount && jobTime > LoopEndTime)
			{
				jobTime -= LoopEndTime - LoopStartTime;
				m_currentloop++;
			}
			// Curve keys are in units of EffectBaseTime, so 1 marks the end of one base run.
			float curvesXValue = jobTime / EffectBaseTime;
			Vector3 cameraPos = camera.transform.position;
			// Matching the target's height to the ray's own height turns the ray only about the
			// vertical axis.
			cameraPos.y = m_rayTransform.position.y;
			m_rayTransform.LookAt(cameraPos, Vector3.up);
			float lightScale = LightPlaneScaleCurve.Evaluate(curvesXValue);
			m_rayTransform.localScale = new Vector3(1f, lightScale, 1f);
			int planeCount = PlaneObjects.Length;
			float offsetPlane = GroundPlanePosOffsetCurve.Evaluate(curvesXValue);
			for (int i = 0; i < planeCount; i++)
			{
				// An offset of 0 keeps a plate at its starting local position, and 1 moves it to
				// its parent's origin.
				Vector3 localPosition = Vector3.Lerp(m_startPlateOffsetsList[i], Vector3.zero, offsetPlane);
				m_plate_TransformList[i].localPosition = localPosition;
			}
			// One ground fade is shared by the ray material, which RayPointObj also uses, and all
			// plate materials.
			float commonGroundFade = GroundPlaneFadeCurve.Evaluate(curvesXValue);
			Color bufferColor = MainColor;
			bufferColor.a *= commonGroundFade;
			m_ray_Material.SetColor(m_colorShaderID, bufferColor);
			for (int j = 0; j < planeCount; j++)
			{
				m_plate_MaterialList[j].SetColor(m_colorShaderID, bufferColor);
			}
			float commonAirFade = AirFadeCurve.Evaluate(curvesXValue);
			bufferColor = MainColor;
			bufferColor.a *= commonAirFade;
			m_rotatedRing_Material.SetColor(m_colorShaderID, bufferColor);
			if (m_icon_Material != null)
			{
				float iconSelfFade = IconFadeCurve.Evaluate(curvesXValue);
				bufferColor = m_startColor;
				// The icon's alpha combines the shared air fade with its own curve, applied to the
				// cached starting tint.
				bufferColor.a *= commonAirFade * iconSelfFade;
				m_icon_Material.SetColor(m_colorShaderID, bufferColor);
			}
			if (m_bageRootWidget != null)
			{
				if (m_bageBackImage != null)
				{
					bufferColor = m_bageBackImage.Color;
					// Badge alpha is set directly to the air fade rather than multiplied by the
					// sprite's original alpha.
					bufferColor.a = commonAirFade;
					m_bageBackImage.Color = bufferColor;
				}
				if (m_bageIconImage != null)
				{
					bufferColor = m_bageIconImage.Color;
					bufferColor.a = commonAirFade;
					m_bageIconImage.Color = bufferColor;
				}
				m_bageRootWidget.transform.localScale = m_bageRootWidgetStartScale * IconFadeCurve.Evaluate(curvesXValue);
			}
			yield return null;
		}
	}

	private void SetAnimationTimeLag(int in_timeLagInMS)
	{
	}

	private void InitStartValues()
	{
		m_isInited = true;
		// The three lists are filled in PlaneObjects order, and the routine reads them by that
		// same index up to PlaneObjects.Length.
		int count = PlaneObjects.Length;
		m_plate_MaterialList = new List<Material>(count);
		m_plate_TransformList = new List<Transform>(count);
		m_startPlateOffsetsList = new List<Vector3>(count);
		for (int i = 0; i < PlaneObjects.Length; i++)
		{
			m_plate_MaterialList.Add(PlaneObjects[i].GetComponent<MeshRenderer>().material);
			m_plate_TransformList.Add(PlaneObjects[i].transform);
			m_startPlateOffsetsList.Add(PlaneObjects[i].transform.localPosition);
		}
		m_ray_Material = RayLightObj.GetComponent<MeshRenderer>().material;
		// Giving RayPointObj the same instance means one SetColor on m_ray_Material updates both
		// renderers; the outer ring shares the inner ring's material in the same way.
		RayPointObj.GetComponent<MeshRenderer>().material = m_ray_Material;
		m_rotatedRing_Material = InearRingObj.GetComponent<MeshRenderer>().material;
		OuterRingObj.GetComponent<MeshRenderer>().material = m_rotatedRing_Material;
		m_colorShaderID = Shader.PropertyToID("_TintColor");
		if (IconObj != null)
		{
			m_icon_Material = IconObj.GetComponent<MeshRenderer>().material;
			m_startColor = m_icon_Material.GetColor(m_colorShaderID);
		}
		m_iconGroupTransform = IconGroupObj.transform;
		m_outerRingTransform = OuterRingObj.transform;
		m_inearRingTransform = InearRingObj.transform;
		m_rayTransform = RayLightObj.transform;
	}
}
