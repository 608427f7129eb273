/*
 * Animates a siege gun building in two parts. Continuous strobes tilt VRotateTransform between
 * MinVerticalAngle and MaxVerticalAngle over VerticalRotationTime, resuming from the current
 * angle. EveryAttack strobes start or stop a burst: after the first delay gun 0 fires, then one
 * more gun every NextShotInterval up to the last. Each shot shows its effect object and recoils
 * along local Z through GunRollbackOffsetCurve. GunTransforms and ShotEffectObjects are indexed in
 * parallel, and m_GunAnimationList holds recoils still in progress.
 */
using UnityEngine;
using System.Collections.Generic;

public class SiegeCannonEffectController : DefenceBuildingEffectControllerBase
{
	public float 			MaxVerticalAngle = 80;
	public float 			MinVerticalAngle = 50;
	public float 			VerticalRotationTime = 0.8f;
	public float			FirstShotDelayFromStartAttack = 0.5f;
	public float			NextShotInterval = 0.3f;
	public float 			GunRollbackAmplitude = 1f;

	public Transform 		VRotateTransform;
	public AnimationCurve 	GunRollbackOffsetCurve;
	public Transform[]		GunTransforms;
	public GameObject[] 	ShotEffectObjects;

	private float 	m_currentVericalAngle;
	private float 	m_targetVericalAngle;
	private bool 	m_targetIsVertical;
	private bool 	m_targetReached = true;
	private float 	m_currentTime;

	/// <summary>
	/// -1 means no gun has fired yet in the current burst.
	/// </summary>
	private int 	m_currentActiveShotIndex = -1;

	/// <summary>
	/// A class rather than a struct, so the time updated inside the RemoveAll lambda persists
	/// between frames.
	/// </summary>
	class GunAnimationStruct
	{
		public int index;
		public float time;

		public GunAnimationStruct(int in_index, float in_time)
		{
			index = in_index;
			time = in_time;
		}
	}

	private List<GunAnimationStruct> m_GunAnimationList = new List<GunAnimationStruct>();
	/// <summary>
	/// Recoil duration: the time of the rollback curve's last key.
	/// </summary>
	private float 	m_GunRollbackAnimationTimeLenght;
	private bool 	m_waitFirstDelay;
	private float 	m_currentWaitFirstDelayTime;
	private float	m_currentTimeAfterLastShot;
	private bool 	m_isShotNow;

	private bool IsShotNow
	{
		// Setting true restarts the burst from the first delay. Setting false only stops new
		// shots, and running recoils finish.
		set 
		{
			m_isShotNow = value;
			if (m_isShotNow)
			{
				m_waitFirstDelay = true;
				m_currentWaitFirstDelayTime = 0;
				m_currentTimeAfterLastShot = 0;
				m_currentActiveShotIndex = -1;
			}
		}
	}

	private void Awake()
	{
		m_GunRollbackAnimationTimeLenght = GunRollbackOffsetCurve.keys[GunRollbackOffsetCurve.length - 1].time;
	}

	private void OnEnable()
	{
		ResetShotEffect();
		// Each enable puts the gun back at the lower angle.
		VRotateTransform.localRotation = Quaternion.AngleAxis(MinVerticalAngle, Vector3.left);
	}

	private void Update()
	{
		float dt = Time.deltaTime;

		if (!m_targetReached)
		{
			m_currentTime += dt;
			float t;
			if (m_currentTime >= VerticalRotationTime)
			{
				t = 1;
				m_targetReached = true;
			}
			else
			{
				// Example: 0.4 s into a 0.8 s tilt gives t = 0.5, which lerps 50 to 80 into 65.
				t = m_currentTime / VerticalRotationTime;
			}

			// The lerp always spans the full range. A partial start comes from the offset that
			// GetAnimationTimeByAngle puts into m_currentTime.
			float targetangle = m_targetIsVertical ? MaxVerticalAngle : MinVerticalAngle;
			float currentAngle = m_targetIsVertical ? MinVerticalAngle : MaxVerticalAngle;
			m_currentVericalAngle = Mathf.Lerp(currentAngle, targetangle, t);

			VRotateTransform.localRotation = Quaternion.AngleAxis(m_currentVericalAngle, Vector3.left);
		}

		// Keeps running after firing stops until every recoil has finished.
		if (m_isShotNow || m_GunAnimationList.Count > 0)
		{
			if (m_waitFirstDelay && m_isShotNow)
			{
				m_currentWaitFirstDelayTime += dt;
				if (m_currentWaitFirstDelayTime >= FirstShotDelayFromStartAttack)
				{
					m_waitFirstDelay = false;
					m_currentActiveShotIndex = 0;
					ShotEffectObjects[0].SetActive(true);

					m_GunAnimationList.Add(new GunAnimationStruct(0, 0));
				}
			}
			else
			{
				m_currentTimeAfterLastShot += dt;
				// Guns are not reused within a burst. With 3 guns, indices 0, 1 and 2 fire, then
				// nothing more.
				if (m_isShotNow && m_currentTimeAfterLastShot >= NextShotInterval && m_currentActiveShotIndex < GunTransforms.Length - 1)
				{
					m_currentTimeAfterLastShot = 0;
					m_currentActiveShotIndex++;
					ShotEffectObjects[m_currentActiveShotIndex].SetActive(true);

					m_GunAnimationList.Add(new GunAnimationStruct(m_currentActiveShotIndex, 0));
				}

				// Advances each recoil. A finished recoil resets the gun's Z to 0, hides its
				// effect and leaves the list.
				m_GunAnimationList.RemoveAll(pair =>
				{
					pair.time += dt;
					if (pair.time >= m_GunRollbackAnimationTimeLenght)
					{
						GunRollbackOffset(GunTransforms[pair.index], 0);
						ShotEffectObjects[pair.index].SetActive(false);
						return true;
					}
					else
					{
						GunRollbackOffset(GunTransforms[pair.index], pair.time);
						return false;
					}
				});

			}
		}

	}

	public override void AttackTransformStrobe(STROBE_TYPE_ENUM in_strobeType, bool in_isOnDisable)
	{
		base.AttackTransformStrobe(in_strobeType, in_isOnDisable);
		switch (in_strobeType)
		{
			case STROBE_TYPE_ENUM.Continuous:
				// Disabling aims at the lower angle; enabling aims at the upper angle.
				m_targetVericalAngle = in_isOnDisable ? MinVerticalAngle : MaxVerticalAngle;
				m_targetIsVertical = !in_isOnDisable;
				if (m_targetVericalAngle != m_currentVericalAngle)
				{
					m_targetReached = false;
					// The start time is mapped from the current angle, so a reversed tilt
					// continues without a jump.
					m_currentTime = GetAnimationTimeByAngle();
				}
				break;
			case STROBE_TYPE_ENUM.EveryAttack:
				IsShotNow = !in_isOnDisable;
				break;
			default:
				break;
		}
	}

	private float GetAnimationTimeByAngle()
	{
		// The fraction is taken relative to the min to max range.
		// Example: 65 in 50 to 80 gives 0.5.
		float t = Mathf.Clamp01((m_currentVericalAngle - MinVerticalAngle) / (MaxVerticalAngle - MinVerticalAngle));
		if (!m_targetIsVertical)
		{
			// When tilting down, time runs from the top. Example: 56° in 50 to 80 gives 0.2 going
			// up, or 0.8 going down, which is 0.64 s of 0.8.
			t = 1 - t;
		}
		t *= VerticalRotationTime;
		return t;
	}

	private void ResetShotEffect()
	{
		// Zeroes the offset and hides the effect for each listed recoil; the list keeps its
		// entries.
		foreach(var gunAnimationStruct in m_GunAnimationList)
		{
			GunRollbackOffset(GunTransforms[gunAnimationStruct.index], 0);
			ShotEffectObjects[gunAnimationStruct.index].SetActive(false);
		}
	}

	private void GunRollbackOffset(Transform in_gunTransform, float in_animationTime)
	{
		// Example: a curve value of 0.5 × amplitude 1 sets local z to 0.5. Only z is replaced.
		float zOffset = GunRollbackOffsetCurve.Evaluate(in_animationTime) * GunRollbackAmplitude;
        Vector3 pos = in_gunTransform.localPosition;
		pos.z = zOffset;
		in_gunTransform.localPosition = pos;
    }
}
