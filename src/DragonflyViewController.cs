/*
 * Animates a unit view's body turn and firing. A target set through OnTargetChangeImpl makes
 * Update turn the body toward the target's damage point. Each shot restarts a timed sequence in
 * which curves drive muzzle visibility, gun recoil and trail alpha. Two line-renderer trails run
 * from the left and right muzzle points to their end points, with a particle burst at each end.
 * Without a target the body eases back to rest, and disabling resets the pose.
 */
using UnityEngine;

public class DragonflyViewController : EffectsControllerBase
{
	public Transform BodyTransform;
	public Transform GunTransform;
	public GameObject MuzzleR;
	public GameObject MuzzleL;
	public GameObject BulletTrailR;
	public GameObject BulletTrailL;

	public ParticleSystem DamageParticleSystem;
	public AnimationCurve GunRollbackOffsetCurve;
	public AnimationCurve GunMuzzleEnableCurve;
	public AnimationCurve TrailTransparencyCurve;
	public float ShotAnimationTime = 1.0f;
	
	private Material m_trailMaterial;
	private Material m_shotMaterial;
	
	private float m_shotTime;
	
	// [0..1]. 0 == Do not target, 1 - look at target
	// 0 mean what look forward during idle animation: Body endges identity.
	private float m_lookAtTargetValue;
	
	// Spped for body rotation
	private float TARGET_ROTATION_SPEED = 1.0f;

	private float GUN_BODY_DISTANCE = 0.4f;

	// Null if free system
	private MapObject m_target = null;
	
	private int m_tintColorShaderPropID;
	/// <summary>
	/// True when no shot animation is running; Update advances the shot clock only while this is
	/// false.
	/// </summary>
	private bool m_shotComplited = true;
	
	
	// Cache
	private LineRenderer m_lineRenderR;
	private LineRenderer m_lineRenderL;
	
	private bool m_isInit;
	
	// Flag to update during the pause time of the game.
	public bool UnscaledDeltaTime = false;
	
	void Awake()
	{
		TryInit ();
	}
	
	private void TryInit()
	{
		if(m_isInit)
		{
			return;
		}
		m_isInit = true;
		
		
		m_tintColorShaderPropID = Shader.PropertyToID( "_TintColor" );
		
		// Material
		m_trailMaterial = BulletTrailR.GetComponent<LineRenderer>().material;
		// Both line renderers share the right trail's material, so one SetColor in
		// TrailTransparency tints both trails.
		BulletTrailL.GetComponent<LineRenderer>().material = m_trailMaterial;
		
		m_shotMaterial = DamageParticleSystem.renderer.material;
		int value = m_trailMaterial.renderQueue;
		// The particle material is queued one step after the trail material so the impact
		// particles render after the trails.
		m_shotMaterial.renderQueue = value+1;
		
		// Cache
		m_lineRenderR = BulletTrailR.GetComponent<LineRenderer>();
		m_lineRenderL = BulletTrailL.GetComponent<LineRenderer>();
	}
	
	/// <summary>
	/// Fires at an explicit transform without needing a stored target; both trail ends meet at its
	/// position because the call below passes true for the unit case.
	/// </summary>
	public void DoShotToTargetTransform(Transform in_targetTransform)
	{
		if(in_targetTransform == null)
		{
			return;
		}
		
		ResetShotAnimation();
		
		// Cnnection
		m_shotComplited = false;
		// Trail
		BuildBulletTrail(true, in_targetTransform.position);
	}
	
	public override void StartAttackRepeatableEffectsImpl()
	{
		// Relies on m_target having been set by OnTargetChangeImpl, since the parameterless
		// BuildBulletTrail reads its damage point.
		ResetShotAnimation();
		
		// Cnnection
		m_shotComplited = false;
		// Trail
		BuildBulletTrail();
	}
	
	public override void StopAttackRepeatableEffectsImpl()
	{
		ResetShotAnimation();
	}
	
	public override void StopAttackContinuousffectsImpl()
	{
		m_target = null;
	}
	
	public override void OnTargetChangeImpl (Unit in_attacker)
	{
		if(in_attacker == null)
		{
			return;
		}
		if(in_attacker.Target != null)
		{
			// Resetting the weight makes the body turn toward the new target gradually rather than
			// snapping.
			m_lookAtTargetValue = 0.0f;
			m_target = in_attacker.Target;
		}
		else
		{
			m_target = null;
		}
	}
	
	void OnDisable()
	{
		m_target = null;
		// Returns the body to rest and applies the muzzle, recoil and trail curves at time 0
		// before ending any shot in progress.
		BodyTransform.localRotation = Quaternion.identity;
		GunMuzzleEnable(0.0f);
		GunRollbackOffset(0.0f);
		TrailTransparency(0.0f);
		ResetShotAnimation();
	}
		
	
	public void Update()
	{
		float deltaTime = UnscaledDeltaTime ? Time.unscaledDeltaTime : Time.deltaTime;
		
		// 1. 
		if(m_shotComplited == false)
		{
			// Update shot time
			m_shotTime += deltaTime;
			// Aniamtion
			GunMuzzleEnable(m_shotTime);
			GunRollbackOffset(m_shotTime);
			TrailTransparency(m_shotTime);
			// Curves are evaluated in seconds since the shot started; once ShotAnimationTime is
			// reached the shot ends, and the last sampled values stay applied until the next shot.
			if(m_shotTime >= ShotAnimationTime)
			{
				ResetShotAnimation();
			}
		}
		
		// 2. Second set body rotation
		if(m_target == null)
		{
			// Move in idle position
			m_lookAtTargetValue -= deltaTime * TARGET_ROTATION_SPEED;
			m_lookAtTargetValue = Mathf.Clamp01(m_lookAtTargetValue);
			// The weight falls at TARGET_ROTATION_SPEED per second, so from 1 the body reaches
			// rest after one second, blending from identity toward its current rotation by the
			// shrinking weight.
			BodyTransform.localRotation = Quaternion.Lerp(Quaternion.identity, BodyTransform.localRotation, m_lookAtTargetValue);
		}
		else
		{
			// Move to target
			m_lookAtTargetValue += deltaTime * TARGET_ROTATION_SPEED;
			m_lookAtTargetValue = Mathf.Clamp01(m_lookAtTargetValue);
			Vector3 direction = m_target.DamagePoint.position - BodyTransform.position;
			Quaternion targetedRotation = Quaternion.LookRotation(direction);
			// Each frame blends from the current world rotation toward facing the damage point by
			// the rising weight, so the turn eases in and holds once the weight reaches 1.
			BodyTransform.rotation = Quaternion.Lerp(BodyTransform.rotation, targetedRotation, m_lookAtTargetValue);
		}
	}

	// 1. Shot animation
	private void ResetShotAnimation()
	{
		m_shotTime = 0.0f;
		m_shotComplited = true;
	}
	
	private void GunRollbackOffset(float in_animationTime)
	{
		float value = GunRollbackOffsetCurve.Evaluate(in_animationTime);
		Vector3 position = GunTransform.localPosition;
		position.z = value;
		GunTransform.localPosition = position;
	}

	private void GunMuzzleEnable(float in_animationTime)
	{
		float value = GunMuzzleEnableCurve.Evaluate(in_animationTime);
		bool isEnable = value > 0.0f;
		MuzzleR.SetActive(isEnable);
		MuzzleL.SetActive(isEnable);
	}

	private void TrailTransparency(float in_animationTime)
	{
		Color color = Color.white;
		color.a = TrailTransparencyCurve.Evaluate(in_animationTime);
		if(color.a > float.Epsilon)
		{
			m_lineRenderL.enabled = m_lineRenderR.enabled = true;
			// Color
			m_trailMaterial.SetColor(m_tintColorShaderPropID, color);
		}
		else
		{
			m_lineRenderL.enabled = m_lineRenderR.enabled = false;
		}
	}	

	// 2. Bullet trail
	private void BuildBulletTrail()
	{
		bool isTargetUnit = m_target is Unit;
		
		Vector3 damagePoint = m_target.DamagePoint.position;
		BuildBulletTrail(isTargetUnit, damagePoint);
	}
	
	private void BuildBulletTrail(bool in_targetIsUnit, Vector3 in_damagePointInWorldSpace)
	{
		TryInit ();
		
		Vector3 endL; 
		Vector3 endR;
		if(in_targetIsUnit)
		{
			endL = endR = in_damagePointInWorldSpace;
		}
		else
		{
			// 1. Fix direction
			Vector3 direction = in_damagePointInWorldSpace - BodyTransform.position;
			// Shortens the aim vector by GUN_BODY_DISTANCE: a target 5 units from the body gives a
			// 4.6-unit offset, which is added to each muzzle point.
			direction -= direction.normalized * GUN_BODY_DISTANCE;
			// 2. Temporary set dragonfly rotation to the direction position
			Quaternion doReset = Quaternion.LookRotation(direction);
			Quaternion tempRotation = BodyTransform.localRotation;
			// The body faces the target only for this calculation, so the muzzle positions read
			// next reflect that facing; its local rotation is restored right after.
			BodyTransform.rotation = doReset;
			// 3. Calculate points for buildings with the same rotation as for trails
			endL = BulletTrailL.transform.position + direction;
			endR = BulletTrailR.transform.position + direction;
			BodyTransform.localRotation = tempRotation;
		}
		// 4. Set trails
		m_lineRenderR.SetPosition (0, BulletTrailR.transform.position);
		m_lineRenderR.SetPosition (1, endR);
		
		m_lineRenderL.SetPosition (0, BulletTrailL.transform.position);
		m_lineRenderL.SetPosition (1, endL);
		// One impact particle is emitted at each trail end; for unit targets both land at the same
		// point.
		DamageParticleSystem.Emit(endR, Vector3.zero, 1.5f, 0.5f, Color.white);
		DamageParticleSystem.Emit(endL, Vector3.zero, 1.5f, 0.5f, Color.white);
	}
}
