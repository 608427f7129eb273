/*
 * While enabled, runs an endless Job that each frame turns the core group toward the main game
 * camera. It also drives the flare's scale and tint alpha from two curves against time since
 * enable. Setup runs once and caches the flare material instance, its original _TintColor and its
 * original scale. Disabling kills the job, and re-enabling restarts the curves from time zero.
 */
using UnityEngine;
using System.Collections;

public class SiegeCannonBulletAnimation : MonoBehaviour
{
	public Transform					m_coreGroupTransform;
	public GameObject 					m_flareObj;
	public AnimationCurve 				FlareFadeCurve;
	public AnimationCurve 				FlareSizeCurve;
	
	private Job							m_animationJob;
	private Material 					m_flareMat;
	private Color						m_flareColor;
	private int							m_colorID;
	private Transform					m_flareTransform;
	private Vector3						m_startFlareScale;
	private bool 						m_isInited;

	private void InitStartValues()
	{
		m_isInited = true;
		m_flareMat = m_flareObj.GetComponent<MeshRenderer>().material;
		m_colorID = Shader.PropertyToID("_TintColor");
		// The original colour is kept so each frame scales alpha from the base value instead of
		// compounding it.
		m_flareColor = m_flareMat.GetColor(m_colorID);
		m_flareTransform = m_flareObj.transform;
		m_startFlareScale = m_flareTransform.localScale;
	}

	private void OnEnable()
	{
		// Both curves are required; without them no animation runs.
		if(FlareFadeCurve != null && FlareSizeCurve != null)
		{
			if(m_isInited == false)
			{
				InitStartValues();
			}
			m_animationJob = new Job(SiegeCunnonAnimationRoutine());
		}
    }
	
	private void OnDisable()
	{
		if(m_animationJob != null && m_animationJob.running)
		{
			m_animationJob.kill();
		}
	}
	
	private IEnumerator SiegeCunnonAnimationRoutine()
	{
		float jobTime = 0;
		Vector3 newScale = Vector3.one;
		
		while (true)
		{
			Camera camera = MonoSingleton<GameCamera>.get.viewControl.mainCamera;
			// Looks at a point along the camera's backward direction with the camera's up as up,
			// so the group billboards toward the camera.
			m_coreGroupTransform.LookAt(transform.position + camera.transform.rotation * Vector3.back, camera.transform.rotation * Vector3.up);
			
			jobTime += Time.smoothDeltaTime;
			float curvesXValue = jobTime;
			
			float scale = FlareSizeCurve.Evaluate(curvesXValue);
			newScale = m_startFlareScale * scale;
			m_flareTransform.localScale = newScale;
			
			float opacity = FlareFadeCurve.Evaluate(curvesXValue);
			Color bufferColor = m_flareColor;
			// Example: a base alpha of 0.8 × opacity 0.5 gives 0.4.
			bufferColor.a *= opacity;
			m_flareMat.SetColor(m_colorID, bufferColor);
			
			yield return null;
		}
	}
}
