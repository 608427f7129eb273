/*
 * Drives the look of a two-barrelled turret: turning it to rest and playing clips when its attack
 * mode changes, making its barrels recoil and playing shot sounds while it fires, and aiming its
 * beams and hit effect at a target. SetChargeValue sets a mode state that Update runs on later
 * frames; a smooth change may first turn the turret to rest, then run a stored callback that plays
 * the clips. AttackTransformStrobe starts or stops the firing loop that Update advances, and
 * ScaleRayToTarget points the beam particles and hit effect at the target.
 */
using UnityEngine;

public class IonCannonViewController : DefenceBuildingEffectControllerBase
{
	/// <summary>
	/// Phases of a smooth mode change. PREPARE_TO_PLAY_ANIMATION turns the turret toward rest,
	/// ANIMATION_PLAY runs the stored callback on the next Update, and FREE_MOVE leaves the turret
	/// alone.
	/// </summary>
	private enum ANIMATION_STATE_ENUM
	{
		FREE_MOVE,
		PREPARE_TO_PLAY_ANIMATION,
		ANIMATION_PLAY
	}

	public enum ATTACK_TYPE_ENUM
	{
		DISABLE,
		GROUND_ONLY,
		GROUND_AND_AIR
	}

	private const string ACTIVE_DEACTIVATE_ANIMATION_NAME = "active_deactivate";

	private const string AIR_GROUND_SWITCH_ANIMATION_NAME = "air_ground";

	private const float SHOT_TIME = 0.25f;

	private const string SwitchGroundAndAir_GroundOnly_SOUND = "buildings.tap_casual";

	private const string FromDisableToActive_SOUND = "14100.activation";

	private const string FronActiveToDisable_SOUND = "15100.activation";

	public GameObject AnimationRootObject;

	public Transform HRotate;

	public Transform VRotate;

	public Transform StvolTransformL;

	public Transform StvolTransformR;

	public GameObject ParticleObjL;

	public GameObject ParticleObjR;

	public GameObject DamageEffect;

	public float PrepareAnimationTimeInSec = 0.5f;

	public AnimationCurve GunRollbackOffsetCurve;

	public float GunRollbackAmplitude = 1f;

	private Transform m_particleObjLTransform;

	private Transform m_particleObjRTransform;

	private string m_currentAnimationName;

	/// <summary>
	/// The mode the turret currently shows. SetChargeValue compares against it, so it must only
	/// change at the end of that method.
	/// </summary>
	private ATTACK_TYPE_ENUM m_currentAttackType = ATTACK_TYPE_ENUM.GROUND_ONLY;

	private ANIMATION_STATE_ENUM m_currentState;

	private float m_currentPrepareAnimationTime;

	private Quaternion m_prepareStartHRotation;

	private Quaternion m_prepareStartVRotation;

	private Quaternion m_prepareTargetVRotation;

	/// <summary>
	/// Clip-playing step saved by a smooth mode change. Update runs it once on reaching
	/// ANIMATION_PLAY and then clears it.
	/// </summary>
	private Callback AnimationCallback;

	private bool m_isAttackNow;

	/// <summary>
	/// Time in seconds since the last shot sound. It wraps every 0.25 s and sets the phase of the
	/// barrel recoil.
	/// </summary>
	private float m_currentGunRollbackAnimationTime;

	/// <summary>
	/// Set when firing starts, so that the hit effect is switched on again at the first shot that
	/// Update times.
	/// </summary>
	private bool m_needActivateDamageEffect;

	private void Awake()
	{
	}

	private void OnEnable()
	{
	}

	private void Update()
	{
		// Lerps both pivots from their starting rotation over PrepareAnimationTimeInSec. For
		// example, with 0.5 s and 0.1 s elapsed, t is 0.2. When the time is up, both pivots snap
		// to identity and the state moves on, so the callback below can run in the same frame.
		if (m_currentState == ANIMATION_STATE_ENUM.PREPARE_TO_PLAY_ANIMATION)
		{
			m_currentPrepareAnimationTime += Time.deltaTime;
			float t = m_currentPrepareAnimationTime / PrepareAnimationTimeInSec;
			HRotate.localRotation = Quaternion.Lerp(m_prepareStartHRotation, Quaternion.identity, t);
			VRotate.localRotation = Quaternion.Lerp(m_prepareStartVRotation, m_prepareTargetVRotation, t);
			if (m_currentPrepareAnimationTime >= PrepareAnimationTimeInSec)
			{
				HRotate.localRotation = Quaternion.identity;
				VRotate.localRotation = Quaternion.identity;
				m_currentState = ANIMATION_STATE_ENUM.ANIMATION_PLAY;
			}
		}
		if (m_currentState == ANIMATION_STATE_ENUM.ANIMATION_PLAY)
		{
			if (AnimationCallback != null)
			{
				Debug.LogWarning("AnimationPlayed");
				AnimationCallback();
				AnimationCallback = null;
			}
			m_currentState = ANIMATION_STATE_ENUM.FREE_MOVE;
		}
		// Runs the firing loop. Each time 0.25 s has passed, one shot sound plays and the timer
		// keeps the excess, so the shot rate does not drift with frame time.
		if (m_isAttackNow)
		{
			m_currentGunRollbackAnimationTime += Time.deltaTime;
			// This phase is computed before the timer wraps, so on a shot frame it may pass 1. For
			// example, 0.26 s gives 1.04.
			float in_animationTime = m_currentGunRollbackAnimationTime / 0.25f;
			if (m_currentGunRollbackAnimationTime >= 0.25f)
			{
				PlayShootSound();
				m_currentGunRollbackAnimationTime -= 0.25f;
				if (m_needActivateDamageEffect)
				{
					m_needActivateDamageEffect = false;
					DamageEffect.SetActive(true);
				}
			}
			// The left barrel runs half a cycle behind the right one, so the two recoil in turn. A
			// right phase of 0.2 gives a left phase of 0.7, and 0.8 gives 1.3, which wraps to 0.3.
			float in_animationTime2 = in_animationTime + 0.5f;
			if (in_animationTime2 > 1f)
			{
				in_animationTime2 -= 1f;
			}
			GunRollbackOffset(StvolTransformR, in_animationTime);
			GunRollbackOffset(StvolTransformL, in_animationTime2);
		}
	}

	/// <summary>
	/// Points both beam emitters at the target and places the hit effect there. The hit effect
	/// faces along the direction from the target back to this object.
	/// </summary>
	public void ScaleRayToTarget(Vector3 in_position)
	{
		ParticleObjL.transform.LookAt(in_position);
		ParticleObjR.transform.LookAt(in_position);
		SetupBulletParticle(in_position);
		DamageEffect.transform.position = in_position;
		Vector3 direction = base.transform.position - in_position;
		DamageEffect.transform.rotation = Quaternion.LookRotation(direction);
	}

	/// <summary>
	/// Sets particle lifetime to distance over speed, so particles reach the target and then
	/// expire. For example, 20 units at a start speed of 40 gives 0.5 s. The left emitter's
	/// distance and speed set the lifetime for both.
	/// </summary>
	private void SetupBulletParticle(Vector3 in_position)
	{
		ParticleSystem particleSystem = ParticleObjL.particleSystem;
		float startLifetime = Vector3.Distance(ParticleObjL.transform.position, in_position) / particleSystem.startSpeed;
		particleSystem.startLifetime = startLifetime;
		ParticleObjR.particleSystem.startLifetime = startLifetime;
	}

	/// <summary>
	/// Sets only the local z of the barrel to the curve value at the given phase times
	/// GunRollbackAmplitude. The x and y offsets stay as they are.
	/// </summary>
	private void GunRollbackOffset(Transform in_gunTransform, float in_animationTime)
	{
		float z = GunRollbackOffsetCurve.Evaluate(in_animationTime) * GunRollbackAmplitude;
		Vector3 localPosition = in_gunTransform.localPosition;
		localPosition.z = z;
		in_gunTransform.localPosition = localPosition;
	}

	/// <summary>
	/// Only Continuous strobes matter here. Starting resets the recoil timer, plays one shot sound
	/// at once and arms the hit effect. Stopping puts both barrels at the curve's phase-0 offset
	/// and hides the hit effect.
	/// </summary>
	public override void AttackTransformStrobe(STROBE_TYPE_ENUM in_strobeType, bool in_isOnDisable)
	{
		base.AttackTransformStrobe(in_strobeType, in_isOnDisable);
		if (in_strobeType == STROBE_TYPE_ENUM.Continuous)
		{
			m_isAttackNow = !in_isOnDisable;
			DamageEffect.SetActive(m_isAttackNow);
			m_currentGunRollbackAnimationTime = 0f;
			if (in_isOnDisable)
			{
				GunRollbackOffset(StvolTransformR, 0f);
				GunRollbackOffset(StvolTransformL, 0f);
				DamageEffect.SetActive(false);
			}
			else
			{
				m_needActivateDamageEffect = true;
				PlayShootSound();
			}
		}
	}

	/// <summary>
	/// Does nothing when the mode is unchanged. A smooth switch to a non-disabled mode runs its
	/// clips on the next Update. A smooth switch to DISABLE first turns the turret to rest; the
	/// vertical target is -30 degrees on x when leaving GROUND_AND_AIR and identity otherwise. A
	/// non-smooth switch samples the end pose at once. All branches read the old
	/// m_currentAttackType, which is overwritten only at the end.
	/// </summary>
	public void SetChargeValue(ATTACK_TYPE_ENUM in_attackType, bool in_smooth)
	{
		if (m_currentAttackType == in_attackType)
		{
			return;
		}
		if (in_smooth)
		{
			if (in_attackType != ATTACK_TYPE_ENUM.DISABLE)
			{
				m_currentState = ANIMATION_STATE_ENUM.ANIMATION_PLAY;
			}
			else
			{
				m_currentState = ANIMATION_STATE_ENUM.PREPARE_TO_PLAY_ANIMATION;
				m_currentPrepareAnimationTime = 0f;
				m_prepareStartHRotation = HRotate.localRotation;
				m_prepareStartVRotation = VRotate.localRotation;
				if (m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR)
				{
					m_prepareTargetVRotation = Quaternion.Euler(-30f, 0f, 0f);
				}
				else
				{
					m_prepareTargetVRotation = Quaternion.identity;
				}
			}
		}
		else
		{
			m_currentState = ANIMATION_STATE_ENUM.FREE_MOVE;
		}
		// Picks the clip routine for the old and new mode pair. A smooth switch stores it for
		// Update, and a non-smooth switch runs it now.
		if (in_attackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR && m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_ONLY)
		{
			if (in_smooth)
			{
				AnimationCallback = delegate
				{
					PlayAnimationFromGroundOnly2GroundAndAir(true);
				};
			}
			else
			{
				PlayAnimationFromGroundOnly2GroundAndAir(false);
			}
		}
		else if (in_attackType == ATTACK_TYPE_ENUM.GROUND_ONLY && m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR)
		{
			if (in_smooth)
			{
				AnimationCallback = delegate
				{
					PlayAnimationFromGroundAndAir2GroundOnly(true);
				};
			}
			else
			{
				PlayAnimationFromGroundAndAir2GroundOnly(false);
			}
		}
		else if (in_attackType == ATTACK_TYPE_ENUM.DISABLE && m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_ONLY)
		{
			if (in_smooth)
			{
				AnimationCallback = delegate
				{
					PlayAnimationFromGroundOnly2Disable(true);
				};
			}
			else
			{
				PlayAnimationFromGroundOnly2Disable(false);
			}
		}
		else if (in_attackType == ATTACK_TYPE_ENUM.GROUND_ONLY && m_currentAttackType == ATTACK_TYPE_ENUM.DISABLE)
		{
			if (in_smooth)
			{
				AnimationCallback = delegate
				{
					PlayAnimationFromDisable2GroundOnly(true);
				};
			}
			else
			{
				PlayAnimationFromDisable2GroundOnly(false);
			}
		}
		else if (in_attackType == ATTACK_TYPE_ENUM.DISABLE && m_currentAttackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR)
		{
			if (in_smooth)
			{
				AnimationCallback = delegate
				{
					PlayAnimationFromGroundAndAir2Disable(true);
				};
			}
			else
			{
				PlayAnimationFromGroundAndAir2Disable(false);
			}
		}
		else if (in_attackType == ATTACK_TYPE_ENUM.GROUND_AND_AIR && m_currentAttackType == ATTACK_TYPE_ENUM.DISABLE)
		{
			if (in_smooth)
			{
				AnimationCallback = delegate
				{
					PlayAnimationFromDisable2GroundAndAir(true);
				};
			}
			else
			{
				PlayAnimationFromDisable2GroundAndAir(false);
			}
		}
		m_currentAttackType = in_attackType;
	}

	/// <summary>
	/// Smooth: queues active_deactivate backwards from near its end, then air_ground forwards.
	/// Instant: samples active_deactivate at its start and air_ground at its end.
	/// </summary>
	private void PlayAnimationFromDisable2GroundAndAir(bool in_smooth)
	{
		if (in_smooth)
		{
			AnimationState animationState = AnimationRootObject.animation.PlayQueued("active_deactivate");
			animationState.speed = -1f;
			animationState.normalizedTime = 0.99f;
			AnimationRootObject.animation.PlayQueued("air_ground");
			PlaySwitchEnableModeSound(true);
		}
		else
		{
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("active_deactivate"), false);
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("air_ground"), true);
		}
	}

	/// <summary>
	/// Mirrors the disable-to-air routine: air_ground plays backwards, then active_deactivate
	/// forwards. The instant path samples air_ground at its start and active_deactivate at its end.
	/// </summary>
	private void PlayAnimationFromGroundAndAir2Disable(bool in_smooth)
	{
		if (in_smooth)
		{
			AnimationState animationState = AnimationRootObject.animation.PlayQueued("air_ground");
			animationState.speed = -1f;
			animationState.normalizedTime = 0.99f;
			AnimationRootObject.animation.PlayQueued("active_deactivate");
			PlaySwitchEnableModeSound(false);
		}
		else
		{
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("air_ground"), false);
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("active_deactivate"), true);
		}
	}

	/// <summary>
	/// Plays active_deactivate backwards from its end. The instant path samples its first frame.
	/// </summary>
	private void PlayAnimationFromDisable2GroundOnly(bool in_smooth)
	{
		if (in_smooth)
		{
			AnimationState animationState = AnimationRootObject.animation["active_deactivate"];
			animationState.speed = -1f;
			animationState.normalizedTime = 1f;
			AnimationRootObject.animation.Play("active_deactivate");
			PlaySwitchEnableModeSound(true);
		}
		else
		{
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("active_deactivate"), false);
		}
	}

	/// <summary>
	/// Plays active_deactivate forwards from its start. The instant path samples its last frame.
	/// </summary>
	private void PlayAnimationFromGroundOnly2Disable(bool in_smooth)
	{
		if (in_smooth)
		{
			AnimationState animationState = AnimationRootObject.animation["active_deactivate"];
			animationState.speed = 1f;
			animationState.normalizedTime = 0f;
			AnimationRootObject.animation.Play("active_deactivate");
			PlaySwitchEnableModeSound(false);
		}
		else
		{
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("active_deactivate"), true);
		}
	}

	/// <summary>
	/// Plays air_ground backwards from its end. The instant path samples its first frame.
	/// </summary>
	private void PlayAnimationFromGroundAndAir2GroundOnly(bool in_smooth)
	{
		if (in_smooth)
		{
			AnimationState animationState = AnimationRootObject.animation["air_ground"];
			animationState.speed = -1f;
			animationState.normalizedTime = 1f;
			AnimationRootObject.animation.Play("air_ground");
			PlaySwitchAttackTypeSound();
		}
		else
		{
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("air_ground"), false);
		}
	}

	/// <summary>
	/// Plays air_ground forwards from its start. The instant path samples its last frame.
	/// </summary>
	private void PlayAnimationFromGroundOnly2GroundAndAir(bool in_smooth)
	{
		if (in_smooth)
		{
			AnimationState animationState = AnimationRootObject.animation["air_ground"];
			animationState.speed = 1f;
			animationState.normalizedTime = 0f;
			AnimationRootObject.animation.Play("air_ground");
			PlaySwitchAttackTypeSound();
		}
		else
		{
			ResetAnimationClipByName(AnimationRootObject, AnimationRootObject.animation.GetClip("air_ground"), true);
		}
	}

	/// <summary>
	/// Poses the object at the clip's last frame when in_rewindOnEnd is true, and at time 0
	/// otherwise. It does nothing if the object or clip is null.
	/// </summary>
	public static void ResetAnimationClipByName(GameObject in_gameObj, AnimationClip in_clip, bool in_rewindOnEnd)
	{
		if (in_clip != null && in_gameObj != null)
		{
			in_gameObj.SampleAnimation(in_clip, in_rewindOnEnd ? in_clip.length : 0f);
		}
	}

	private void PlayShootSound()
	{
		if (MasterAudioConstants.SoundsEnabled())
		{
			MasterAudio.PlaySound3DAtTransformAndForget("blaster_shot", base.transform);
		}
	}

	/// <summary>
	/// Chooses the activation sound for the direction of the switch. Like the other sound helpers,
	/// it plays nothing unless sounds are enabled.
	/// </summary>
	private void PlaySwitchEnableModeSound(bool in_toActive)
	{
		if (MasterAudioConstants.SoundsEnabled())
		{
			MasterAudio.PlaySound3DAtTransformAndForget((!in_toActive) ? "15100.activation" : "14100.activation", base.transform);
		}
	}

	private void PlaySwitchAttackTypeSound()
	{
		if (MasterAudioConstants.SoundsEnabled())
		{
			MasterAudio.PlaySound3DAtTransformAndForget("buildings.tap_casual", base.transform);
		}
	}
}
