/*
 * Shows and colours two flat rings, an inner one (MinRadiusObj) and an outer one (MaxRadiusObj),
 * selected through RING_TYPE_ENUM. TryInit must succeed before the colour and scale calls, because
 * it caches the transforms and the per-object material instances they use. SetLerpColor picks a
 * colour between start and end colours for a ring type and passes it to SetColor. The REPAIR type
 * has its own end colour but writes to the outer ring's material, and SetActive and SetScale do
 * nothing for it.
 */
using UnityEngine;

public class ObjectSelectionViewController : MonoBehaviour
{
	public enum RING_TYPE_ENUM
	{
		INEAR,
		OUTER,
		REPAIR
	}

	public GameObject MaxRadiusObj;

	public AnimationCurve MaxRadiusCurve;

	public Color MaxRadiusStartColor;

	public Color MaxRadiusEndColor;

	public GameObject MaxRepairRadiusObj;

	public Color MaxRepairRadiusEndColor;

	public GameObject MinRadiusObj;

	public AnimationCurve MinRadiusCurve;

	public Color MinRadiusStartColor;

	public Color MinRadiusEndColor;

	private Material m_InearRingMat;

	private Material m_OuterRingMat;

	private Transform m_minRadiusTransform;

	private Transform m_maxRadiusTransform;

	private bool m_isInited;

	private bool m_setupIsValid;

	private bool m_isRepair;

	/// <summary>
	/// Stays -1 until SetupElementMaterials resolves "_Color", so colour calls only reach the
	/// material after TryInit has succeeded.
	/// </summary>
	private int m_colorShaderPropID = -1;

	private float m_minDiameter;

	private float m_maxDiameter;

	public bool IsRepair
	{
		get
		{
			return m_isRepair;
		}
		set
		{
			m_isRepair = value;
		}
	}

	public float MinDiameter
	{
		get
		{
			return m_minDiameter;
		}
		set
		{
			m_minDiameter = value;
		}
	}

	public float MaxDiameter
	{
		get
		{
			return m_maxDiameter;
		}
		set
		{
			m_maxDiameter = value;
		}
	}

	/// <summary>
	/// Runs once only: m_isInited is set before validation, so a failed check is never retried and
	/// PrefabIsValid keeps returning false. A curve with zero keys counts as invalid just like a
	/// missing one.
	/// </summary>
	public void TryInit()
	{
		if (m_isInited)
		{
			return;
		}
		m_isInited = true;
		m_setupIsValid = true;
		if (MaxRadiusObj == null || MinRadiusObj == null || MaxRadiusCurve == null || MaxRadiusCurve.length <= 0 || MinRadiusCurve == null || MinRadiusCurve.length <= 0)
		{
			m_setupIsValid = false;
			return;
		}
		m_minRadiusTransform = MinRadiusObj.transform;
		m_maxRadiusTransform = MaxRadiusObj.transform;
		SetupElementMaterials();
	}

	public bool PrefabIsValid()
	{
		return m_setupIsValid;
	}

	/// <summary>
	/// REPAIR and OUTER both write the outer ring's material, so the last call of either sets the
	/// colour shown.
	/// </summary>
	public void SetColor(ref Color in_color, RING_TYPE_ENUM is_ringType)
	{
		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			m_InearRingMat.SetColor(m_colorShaderPropID, in_color);
			break;
		case RING_TYPE_ENUM.OUTER:
			m_OuterRingMat.SetColor(m_colorShaderPropID, in_color);
			break;
		case RING_TYPE_ENUM.REPAIR:
			m_OuterRingMat.SetColor(m_colorShaderPropID, in_color);
			break;
		}
	}

	/// <summary>
	/// Color.Lerp clamps in_float to 0..1. For example, REPAIR at 0.5 gives the midpoint between
	/// MinRadiusStartColor and MaxRepairRadiusEndColor. The white default is kept only for a value
	/// outside the three enum cases.
	/// </summary>
	public void SetLerpColor(float in_float, RING_TYPE_ENUM is_ringType)
	{
		Color color = Color.white;
		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			color = Color.Lerp(MinRadiusStartColor, MinRadiusEndColor, in_float);
			break;
		case RING_TYPE_ENUM.OUTER:
			color = Color.Lerp(MaxRadiusStartColor, MaxRadiusEndColor, in_float);
			break;
		case RING_TYPE_ENUM.REPAIR:
			color = Color.Lerp(MinRadiusStartColor, MaxRepairRadiusEndColor, in_float);
			break;
		}
		SetColor(ref color, is_ringType);
	}

	/// <summary>
	/// Only INEAR and OUTER toggle an object, so REPAIR is ignored here.
	/// </summary>
	public void SetActive(bool in_active, RING_TYPE_ENUM is_ringType)
	{
		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			MinRadiusObj.SetActive(in_active);
			break;
		case RING_TYPE_ENUM.OUTER:
			MaxRadiusObj.SetActive(in_active);
			break;
		}
	}

	/// <summary>
	/// Y is fixed at 0.01 to keep the ring flat, so in_scale 4 gives a local scale of (4, 0.01, 4).
	/// </summary>
	public void SetScale(float in_scale, RING_TYPE_ENUM is_ringType)
	{
		Vector3 localScale = new Vector3(in_scale, 0.01f, in_scale);
		switch (is_ringType)
		{
		case RING_TYPE_ENUM.INEAR:
			m_minRadiusTransform.localScale = localScale;
			break;
		case RING_TYPE_ENUM.OUTER:
			m_maxRadiusTransform.localScale = localScale;
			break;
		}
	}

	/// <summary>
	/// Renderer.material returns a per-object instance, so later colour changes affect only these
	/// two rings and not the shared asset.
	/// </summary>
	private void SetupElementMaterials()
	{
		m_InearRingMat = MinRadiusObj.renderer.material;
		m_OuterRingMat = MaxRadiusObj.renderer.material;
		m_colorShaderPropID = Shader.PropertyToID("_Color");
	}

	public void SetActiveForAllElements(bool in_active)
	{
		MinRadiusObj.SetActive(in_active);
		MaxRadiusObj.SetActive(in_active);
	}
}
