/*
 * Makes an icon group face the camera each frame while scaling and fading its mesh along two
 * curves. The animation runs as a Job coroutine started on each enable, restarting from time 0,
 * and it is killed on disable. UnscaledDeltaTime selects both the camera (the GUI 3D layer or the
 * game camera) and the clock.
 */
using System.Collections;
using PureGUI;
using UnityEngine;

public class PerkIconBlinkAndLookAt : MonoBehaviour
{
	public Transform m_groupTransform;

	public GameObject m_renderObj;

	public AnimationCurve FadeCurve;

	public AnimationCurve SizeCurve;

	public bool UnscaledDeltaTime;

	private Job m_animationJob;

	private Material m_material;

	private Color m_startColor;

	private int m_colorID;

	private Transform m_renderObjTransform;

	private Vector3 m_startRenderObjScale;

	private bool m_isInited;

	private void InitStartValues()
	{
		m_isInited = true;
		// Starting tint and scale are cached once, so curve values multiply the originals and
		// never compound across enables.
		m_colorID = Shader.PropertyToID("_TintColor");
		m_material = m_renderObj.GetComponent<MeshRenderer>().material;
		m_startColor = m_material.GetColor(m_colorID);
		m_renderObjTransform = m_renderObj.transform;
		m_startRenderObjScale = m_renderObjTransform.localScale;
	}

	private void OnEnable()
	{
		// If either curve is missing, nothing is initialised and no animation starts.
		if (FadeCurve != null && SizeCurve != null)
		{
			if (!m_isInited)
			{
				InitStartValues();
			}
			m_animationJob = new Job(AnimationRoutine());
		}
	}

	private void OnDisable()
	{
		if (m_animationJob != null && m_animationJob.running)
		{
			m_animationJob.kill();
		}
	}

	private IEnumerator AnimationRoutine()
	{
		float jobTime = 0f;
		Vector3 newScale = Vector3.one;
		while (true)
		{
			Camera camera;
			if (UnscaledDeltaTime)
			{
				camera = PureCamera.Renderer3DLayer.camera;
			}
			else
			{
				camera = MonoSingleton<GameCamera>.get.viewControl.mainCamera;
			}
			// The group copies the camera's orientation rather than aiming at its position: it
			// looks along the camera's back vector with the camera's up, so it stays parallel to
			// the view plane.
			m_groupTransform.LookAt(m_groupTransform.position + camera.transform.rotation * Vector3.back, camera.transform.rotation * Vector3.up);
			if (UnscaledDeltaTime)
			{
				jobTime += Time.unscaledDeltaTime;
			}
			else
			{
				jobTime += Time.smoothDeltaTime;
			}
			// Time is not wrapped, so the curves are read at raw seconds since enable; past the
			// last key, each curve's own wrap mode decides the value.
			float curvesXValue = jobTime;
			float scale = SizeCurve.Evaluate(curvesXValue);
			newScale = m_startRenderObjScale * scale;
			m_renderObjTransform.localScale = newScale;
			float opacity = FadeCurve.Evaluate(curvesXValue);
			Color bufferColor = m_startColor;
			// Only alpha is scaled, so the RGB of the starting tint is kept.
			bufferColor.a *= opacity;
			m_material.SetColor(m_colorID, bufferColor);
			yield return null;
		}
	}
}
