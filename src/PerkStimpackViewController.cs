/*
 * Runs a timed perk indicator as a state machine that Update advances, FadeIn, then Idle, then
 * FadeOut, then None, once StartPerk sets the durations. Fade-in drives scale and opacity from
 * curves, idle shrinks a segmented ring to count down the remaining time, and fade-out lowers
 * opacity linearly. The ring is a generated mesh on the screw object built from SegmentCount
 * copies of SegmentMesh. It is shrunk by trimming triangle indices from its end and rebuilt only
 * when the count grows. TryInit caches material instances and transforms and must run before any
 * of this.
 */
using System.Collections.Generic;
using UnityEngine;

public class PerkStimpackViewController : MonoBehaviour
{
	private enum PerkStimpackState
	{
		FadeIn,
		Idle,
		FadeOut,
		None
	}

	public GameObject SkrewObj;

	public GameObject BodyObj;

	public GameObject CircleObj;

	public AnimationCurve StartCircleScaleCurve;

	public AnimationCurve StartSkrewScaleCurve;

	public AnimationCurve StartSkrewAndCircleFadeInCurve;

	public AnimationCurve StartBodyFadeInCurve;

	public float FadeInAnimationTimeLenght;

	public float FadeOutAnimationTimeLenght;

	public Mesh SegmentMesh;

	public int SegmentCount;

	public string SegmentCounterSoundName;

	private Material m_SkrewMat;

	private Material m_BodyMat;

	private Material m_CircleMat;

	private Transform m_CircleTrans;

	private Transform m_SkrewTrans;

	private PerkStimpackState m_currentState = PerkStimpackState.None;

	private Color m_startScrewColor;

	private Color m_startCircleColor;

	private float m_startBodyOpacity;

	private bool m_isInit;

	private float m_currentStateTime;

	private float m_currentPerkEffectTime;

	private float m_perkEffectTimeLenght;

	private float m_idleStatePerkEffectTimeLenght;

	private Mesh m_mergedMesh;

	/// <summary>
	/// Trimming assumes each SegmentMesh copy adds exactly 6 indices (two triangles) to submesh 0.
	/// </summary>
	private int m_indexCountPerSegment = 6;

	private int m_currentSegmentCount;

	private float m_startFadeOutAtTime;

	public bool UnscaledDeltaTime;

	public void StartPerk(float in_timeLenght)
	{
		TryInit();
		m_perkEffectTimeLenght = in_timeLenght;
		// For an in_timeLenght of 10 and a fade-out of 1, fade-out begins when total elapsed time
		// reaches 9.
		m_startFadeOutAtTime = in_timeLenght - FadeOutAnimationTimeLenght;
		// Fade-in and fade-out lengths are subtracted, so with a fade-in of 1 idle spans 10 - 2 = 8 in that example.
		m_idleStatePerkEffectTimeLenght = in_timeLenght - (FadeInAnimationTimeLenght + FadeOutAnimationTimeLenght);
		m_currentState = PerkStimpackState.FadeIn;
		SetScale(1f, 1f);
		SetMaterialParams(0f, 0f);
		m_currentStateTime = 0f;
		m_currentPerkEffectTime = 0f;
		// Resets to a full ring; the mesh is rebuilt only if it currently holds fewer segments.
		SetSegmentCount(SegmentCount, false);
	}

	/// <summary>
	/// Both timers advance every frame in every state, including None, where nothing else happens.
	/// </summary>
	private void Update()
	{
		float deltaTime;
		if (UnscaledDeltaTime)
		{
			deltaTime = Time.unscaledDeltaTime;
		}
		else
		{
			deltaTime = Time.deltaTime;
		}
		m_currentStateTime += deltaTime;
		m_currentPerkEffectTime += deltaTime;
		switch (m_currentState)
		{
		case PerkStimpackState.FadeIn:
			SetScale(StartSkrewScaleCurve.Evaluate(m_currentStateTime), StartCircleScaleCurve.Evaluate(m_currentStateTime));
			SetMaterialParams(StartSkrewAndCircleFadeInCurve.Evaluate(m_currentStateTime), StartBodyFadeInCurve.Evaluate(m_currentStateTime));
			// The overshoot carries into Idle: with a fade-in of 1 and a state time of 1.02, Idle
			// starts at 0.02.
			if (m_currentStateTime > FadeInAnimationTimeLenght)
			{
				m_currentStateTime -= FadeInAnimationTimeLenght;
				m_currentState = PerkStimpackState.Idle;
				SetScale(1f, 1f);
				SetMaterialParams(1f, 1f);
			}
			break;
		case PerkStimpackState.Idle:
			// The value falls from 1 to 0 across the idle span. With 12 segments at the halfway
			// point, (int)(12 * 0.5) gives 6; any value just under 1 already truncates to 11.
			SetSegmentCountByValue(1f - m_currentStateTime / m_idleStatePerkEffectTimeLenght, true);
			// Fade-out starts on total elapsed time, not state time, so it begins on schedule even
			// if the idle ratio has not reached 0.
			if (m_currentPerkEffectTime >= m_startFadeOutAtTime)
			{
				m_currentStateTime = 0f;
				m_currentState = PerkStimpackState.FadeOut;
			}
			break;
		case PerkStimpackState.FadeOut:
		{
			// Linear from 1 down to 0: with a fade-out of 1 and a state time of 0.25, opacity is
			// 0.75.
			float opacity = (FadeOutAnimationTimeLenght - m_currentStateTime) / FadeOutAnimationTimeLenght;
			SetMaterialParams(opacity, opacity);
			if (m_currentPerkEffectTime >= m_perkEffectTimeLenght)
			{
				m_currentStateTime = 0f;
				m_currentState = PerkStimpackState.None;
				SetMaterialParams(0f, 0f);
			}
			break;
		}
		}
	}

	private void Awake()
	{
		TryInit();
	}

	private void OnEnable()
	{
		TryInit();
	}

	private void TryInit()
	{
		if (!m_isInit)
		{
			m_isInit = true;
			SetupMaterials();
			m_CircleTrans = CircleObj.transform;
			m_SkrewTrans = SkrewObj.transform;
			SetupMesh();
		}
	}

	private void SetupMaterials()
	{
		m_SkrewMat = SkrewObj.renderer.material;
		m_BodyMat = BodyObj.renderer.material;
		m_CircleMat = CircleObj.renderer.material;
		m_startScrewColor = m_SkrewMat.color;
		m_startCircleColor = m_CircleMat.color;
		m_startBodyOpacity = m_BodyMat.GetFloat(ShaderPropertyIDHolder.Opacity);
	}

	/// <summary>
	/// The screw keeps its RGB and scales only alpha, the circle's whole colour (RGB too) is
	/// multiplied, and body opacity is written as given rather than scaled.
	/// </summary>
	private void SetMaterialParams(float in_screwAndCircleOpacity, float m_bodyOpacity)
	{
		Color color = m_startScrewColor;
		color.a *= in_screwAndCircleOpacity;
		m_SkrewMat.color = color;
		// The same colour goes into both the main colour and the Color2 property of the screw
		// material.
		m_SkrewMat.SetColor(ShaderPropertyIDHolder.Color2, color);
		color = m_startCircleColor * in_screwAndCircleOpacity;
		m_CircleMat.color = color;
		m_BodyMat.SetFloat(ShaderPropertyIDHolder.Opacity, m_bodyOpacity);
	}

	private void SetScale(float in_screwScale, float in_circleScale)
	{
		m_SkrewTrans.localScale = new Vector3(in_screwScale, 1f, in_screwScale);
		m_CircleTrans.localScale = new Vector3(in_circleScale, 1f, in_circleScale);
	}

	private void SetupMesh()
	{
		m_mergedMesh = new Mesh();
		m_mergedMesh.name = "stimpack_skrew_mesh(generated)";
		m_mergedMesh.MarkDynamic();
		MeshFilter component = SkrewObj.GetComponent<MeshFilter>();
		component.mesh = m_mergedMesh;
	}

	private void ResetMesh(int in_segmentCount)
	{
		List<CombineInstance> list = new List<CombineInstance>(in_segmentCount);
		CombineInstance item = default(CombineInstance);
		item.mesh = SegmentMesh;
		item.subMeshIndex = 0;
		// The step uses SegmentCount, not in_segmentCount, so each segment keeps its angular slot
		// whatever the count. With 12 segments the step is -30 degrees, and segments sit at 180,
		// 150, 120 and so on.
		float angleStep = -360f / SegmentCount;
		for (int i = 0; i < in_segmentCount; i++)
		{
			Quaternion rotation = Quaternion.AngleAxis(angleStep * i + 180f, Vector3.up);
			item.transform = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
			list.Add(item);
		}
		// CombineMeshes replaces the mesh contents and, by default, merges everything into one
		// submesh, which is why indices are read from and written to submesh 0.
		m_mergedMesh.CombineMeshes(list.ToArray());
		m_currentSegmentCount = in_segmentCount;
	}

	/// <summary>
	/// Growing rebuilds with in_count segments, which makes m_currentSegmentCount equal in_count,
	/// so no indices are then removed. Shrinking drops trailing indices, that is, the last segments
	/// combined. The sound plays on every change.
	/// </summary>
	private void SetSegmentCount(int in_count, bool in_withSound)
	{
		if (m_currentSegmentCount != in_count)
		{
			if (m_currentSegmentCount < in_count)
			{
				ResetMesh(in_count);
			}
			MasterAudioHelper.Play3DSound(SegmentCounterSoundName, base.transform);
			// Going from 12 to 11 removes 6 indices from the end of the list.
			int removedIndexCount = m_indexCountPerSegment * (m_currentSegmentCount - in_count);
			m_currentSegmentCount = in_count;
			List<int> list = new List<int>(m_mergedMesh.GetIndices(0));
			list.RemoveRange(list.Count - removedIndexCount, removedIndexCount);
			m_mergedMesh.SetIndices(list.ToArray(), MeshTopology.Triangles, 0);
		}
	}

	public void SetSegmentCountByValue(float in_value, bool in_withSound)
	{
		// The cast truncates toward zero, so a segment disappears as soon as the value drops below
		// its threshold.
		int in_count = (int)(SegmentCount * in_value);
		SetSegmentCount(in_count, in_withSound);
	}
}
