/*
 * Plays a two-gun shot on a fixed 2.5 second timeline. StartAttackRepeatableEffectsImpl calls
 * DoFire, which builds the left and right OneSideShotEffect on first use and restarts the clock.
 * Update picks a phase from the elapsed time. In PREPARE_SHOT the guns turn toward the start of
 * the target path. In SHOT both targets sweep a mirrored pattern while the rays stretch and their
 * shared texture scrolls. In AFTER_SHOT the guns swing to a fixed yaw, and the timeline then falls
 * back to NONE. Each phase change saves the guns' rotation so the next blend starts from the
 * current pose. OnTargetChangeImpl supplies the distance that pushes the pattern forward.
 */
using UnityEngine;

public class ThorShotViewController : EffectsControllerBase 
{
	public ThorShotViewControllerPropHolder PropHolder = null;
	public int                              EffectPartsIndex = 0;

	/// <summary>
	/// Total length of one shot cycle in seconds. Once elapsed time reaches it, the state becomes
	/// NONE.
	/// </summary>
	const float									ATTACK_TIME_LENGHT  = 2.5f;
	Material 									m_rayLineRenderMat  = null; 	
	Vector2										m_rayUVOffset       = Vector2.zero;
	bool										m_shotEffectIsInit  = false;
	ATTACK_STATE 								m_currentAttackState = ATTACK_STATE.NONE;
	float										m_currentAnimationTime = 0.0f;
	/// <summary>
	/// Both are computed in TryInitShot. With StartFireDelay 0.5 and FireTimeLenght 1.5, the
	/// after-shot phase starts at 2.0 and lasts 0.5.
	/// </summary>
	float										m_afterShotTimeLenght = 1.0f;
	float										m_afterShotTimeStart  = 1.0f;

	OneSideShotEffect 							m_shotEffectSideL = null;
	OneSideShotEffect							m_shotEffectSideR = null;
	float										m_shotValue = 0.0f;
	/// <summary>
	/// Stays at 3 until a target change sets it.
	/// </summary>
	float										m_distanceToTarget = 3.0f;

	public Transform GunTransformL = null;
	public Transform GunTransformR = null;
	public Transform RootTransform = null;

	public override void StartAttackRepeatableEffectsImpl()
	{
		DoFire();
	}
	
	
	public override void StopAttackRepeatableEffectsImpl()
	{
		Reset();
	}

	void Reset()
	{
		m_currentAnimationTime = 0.0f;
		m_currentAttackState   = ATTACK_STATE.NONE;
		
		// The side effects only exist after the first DoFire, so before that only the state is
		// cleared.
		if( m_shotEffectIsInit == true )
		{
			m_shotEffectSideL.SetRayVisibility(false);
			m_shotEffectSideR.SetRayVisibility(false);
			
			m_shotEffectSideL.SetTargetVisibility(false);
			m_shotEffectSideR.SetTargetVisibility(false);
		}
		
	}
		
	
	void OnDisable()
	{
		Reset();
	}
	
	public override void OnTargetChangeImpl(Unit in_attacker)
	{
		if( in_attacker == null ) return;
		if( in_attacker.Target == null ) return;
		
		// This is the distance from the target to RootTransform. TargetMove adds it to the local z
		// of the target path.
		m_distanceToTarget = Vector3.Distance( in_attacker.Target.GameObject.transform.position, RootTransform.position );
	}
	
	public void DoFire()
	{
		TryInitShot();
		
		m_currentAnimationTime = 0.0f;
		// The state is set directly, skipping TryChangeAttackState, so the prepare blend starts
		// from the rotation saved at the last state change.
		m_currentAttackState   = ATTACK_STATE.PREPARE_SHOT;
	}
	
	void TryInitShot()
	{
		if( m_shotEffectIsInit == true ) return;
		
		m_shotEffectIsInit = true;
		m_shotEffectSideL = new OneSideShotEffect( PropHolder, EffectPartsIndex, GunTransformL, RootTransform, true );
		m_shotEffectSideR = new OneSideShotEffect( PropHolder, EffectPartsIndex, GunTransformR, RootTransform, false );
		
		// The chained assignment gives the right ray the left ray's material instance, so one
		// material scrolls both rays.
		m_rayLineRenderMat = m_shotEffectSideR.RayMaterial = m_shotEffectSideL.RayMaterial;
		
		// The shot ends this many seconds into the timeline, and the rest of the 2.5 seconds
		// becomes the after-shot phase.
		m_afterShotTimeStart  = PropHolder.StartFireDelay + PropHolder.FireTimeLenght;
		m_afterShotTimeLenght = ATTACK_TIME_LENGHT - m_afterShotTimeStart;
		
		m_shotEffectSideL.SaveCurrentRotationOfGun();
		m_shotEffectSideR.SaveCurrentRotationOfGun();
	}
	
	void Update()
	{
		if( m_currentAttackState != ATTACK_STATE.NONE  )
		{
			float deltaTime = Time.deltaTime;
			m_currentAnimationTime += deltaTime;
			
			ATTACK_STATE newAttackState = ATTACK_STATE.NONE;
			// Example with a delay of 0.5 and a fire time of 1.5: t=0.3 is PREPARE_SHOT, t=1.0 is
			// SHOT, t=2.2 is AFTER_SHOT, and t=2.6 stays NONE. NONE hides the targets and stops
			// further updates.
			if( m_currentAnimationTime < PropHolder.StartFireDelay )
			{
				newAttackState = ATTACK_STATE.PREPARE_SHOT;
			}
			else if( m_currentAnimationTime < m_afterShotTimeStart )
			{
				newAttackState = ATTACK_STATE.SHOT;	
			}
			else if( m_currentAnimationTime < ATTACK_TIME_LENGHT )
			{
				newAttackState = ATTACK_STATE.AFTER_SHOT;	
			}
			
			// This runs before the switch, so on the first frame of a phase the visibility is set
			// and the start rotation is saved before any movement.
			TryChangeAttackState(newAttackState);
			
			switch( newAttackState )
			{
				case ATTACK_STATE.SHOT:
					
					// Maps the shot window to 0..1. For example, t=1.25 gives (1.25-0.5)/1.5 =
					// 0.5.
					float shotNormalizedValue = ( m_currentAnimationTime - PropHolder.StartFireDelay ) / PropHolder.FireTimeLenght;
					m_shotValue = shotNormalizedValue;
					
					m_shotEffectSideL.TargetMove( shotNormalizedValue, m_distanceToTarget );
					m_shotEffectSideR.TargetMove( shotNormalizedValue, m_distanceToTarget );
					
					float baseRayScaleSize = PropHolder.RayScaleWhileFireCurve.Evaluate( m_shotValue );
					m_shotEffectSideL.RayScale(baseRayScaleSize);
					m_shotEffectSideR.RayScale(baseRayScaleSize);
					
					m_rayUVOffset.x += deltaTime * PropHolder.OutlineShapeMoveSpeed;
					// The two UV offsets scroll at separate speeds and are wrapped into 0..1.
					if( m_rayUVOffset.x > 1.0f ) { m_rayUVOffset.x %= 1.0f; }
					m_rayUVOffset.y += deltaTime * PropHolder.InlineShapeMoveSpeed;
					if( m_rayUVOffset.y > 1.0f ) { m_rayUVOffset.y %= 1.0f; }
					m_rayLineRenderMat.mainTextureOffset = m_rayUVOffset;
					// Tiling is scaled by the left ray's length, which keeps texture density
					// steady as the ray stretches. Both rays share this one material.
					m_rayLineRenderMat.mainTextureScale	 = new Vector2( PropHolder.OutlineShapeScale, PropHolder.InlineShapeScale ) * m_shotEffectSideL.RayLenght;
					
					break;
				case ATTACK_STATE.PREPARE_SHOT:
					
					// Runs from 0 to 1 across the prepare delay and is used as the rotation blend
					// factor.
					float prepareToShotNormalizedValue = m_currentAnimationTime / PropHolder.StartFireDelay;
					m_shotEffectSideL.MoveGunTransformByState( true, m_distanceToTarget, prepareToShotNormalizedValue );
					m_shotEffectSideR.MoveGunTransformByState( true, m_distanceToTarget, prepareToShotNormalizedValue );
					break;
				case ATTACK_STATE.AFTER_SHOT:
					
					// With the example values, t=2.25 gives (2.25-2.0)/0.5 = 0.5.
					float afterShotShotNormalizedValue = ( m_currentAnimationTime - m_afterShotTimeStart ) / m_afterShotTimeLenght;
					
					m_shotEffectSideL.MoveGunTransformByState( false, m_distanceToTarget, afterShotShotNormalizedValue );
					m_shotEffectSideR.MoveGunTransformByState( false, m_distanceToTarget, afterShotShotNormalizedValue );
					break;
			}
		}
	}
	
	void TryChangeAttackState( ATTACK_STATE in_state )
	{
		// Only real transitions save rotations and toggle visibility.
		if( m_currentAttackState == in_state ) return;
		
		m_currentAttackState = in_state;
		m_shotEffectSideL.SaveCurrentRotationOfGun();
		m_shotEffectSideR.SaveCurrentRotationOfGun();
		
		
		if( in_state == ATTACK_STATE.SHOT   ) 
		{
			m_shotEffectSideL.SetRayVisibility(true);
			m_shotEffectSideR.SetRayVisibility(true);
			
			m_shotEffectSideL.SetTargetVisibility(true);
			m_shotEffectSideR.SetTargetVisibility(true);

			m_shotEffectSideL.SetTargetPSEmmit(true);
			m_shotEffectSideR.SetTargetPSEmmit(true);
		}
		else 
		{
			m_shotEffectSideL.SetRayVisibility(false);
			m_shotEffectSideR.SetRayVisibility(false);

			m_shotEffectSideL.SetTargetPSEmmit(false);
			m_shotEffectSideR.SetTargetPSEmmit(false);
			
			// In AFTER_SHOT the targets stay visible with emission stopped. PREPARE_SHOT and NONE
			// hide them.
			if( in_state != ATTACK_STATE.AFTER_SHOT )
			{
				m_shotEffectSideL.SetTargetVisibility(false);
				m_shotEffectSideR.SetTargetVisibility(false);
			}
		}
	}
	
	enum ATTACK_STATE
	{
		NONE,
		PREPARE_SHOT,
		SHOT,
		AFTER_SHOT
	}

}

/// <summary>
/// One gun's half of the shot. It owns an instantiated ray under the gun, a target under the root,
/// and a fire effect under the target.
/// </summary>
public class OneSideShotEffect
{
	bool                                    m_isLeft;
	ThorShotViewControllerPropHolder 		m_propHolder         = null;
	Transform          						m_gunTransform		 = null;
	
	GameObject							    m_rayObj			 = null;
	LineRenderer								m_rayLineRender		 = null;
	Transform								m_rayTransform		 = null;
	float									m_rayLenght			 = 0.0f;

	GameObject								m_targetObj			 = null;
	Transform								m_targetTransform	 = null;
	ParticleSystem							m_targetBlinkPS		 = null;
	ParticleSystem							m_targetFirePS		 = null;

	Quaternion								m_startGunRotation	= Quaternion.identity;

	public OneSideShotEffect( ThorShotViewControllerPropHolder in_propHolder, int in_effectPartsIndex, Transform in_gunTransform, Transform in_targetRootTransform, bool in_isLeft )
	{
		m_propHolder              = in_propHolder;
		ThorShotEffectParts parts = in_propHolder.ThorShotEffectPartsArray[in_effectPartsIndex];
		
		m_gunTransform            = in_gunTransform;
		m_isLeft				  = in_isLeft;
		
		//	Create ray
		m_rayObj = GameObject.Instantiate( parts.Ray ) as GameObject;
		// The ray is parented to the gun, so it follows the gun's aim.
		m_rayTransform = m_rayObj.transform;
		m_rayTransform.parent = in_gunTransform;
		ResetTransformHelper( m_rayTransform );
		Vector3 rayLocalPosition = parts.RayOffset;
		// The left gun mirrors the x offset, so one RayOffset serves both sides.
		if( in_isLeft ) rayLocalPosition.x = -rayLocalPosition.x;
		m_rayTransform.localPosition = rayLocalPosition;
		m_rayLineRender = m_rayObj.GetComponent<LineRenderer>();
		m_rayObj.SetActive(false);
		
		//	Create target
		m_targetObj = GameObject.Instantiate( parts.TargetBlink ) as GameObject;
		// The target is parented to the shared root, not the gun, so aiming the gun does not move
		// it.
		m_targetTransform = m_targetObj.transform;
		m_targetTransform.parent = in_targetRootTransform;
		ResetTransformHelper( m_targetTransform );
		m_targetBlinkPS = m_targetObj.GetComponent<ParticleSystem>();
		
		GameObject targetFireObj = GameObject.Instantiate( parts.TargetFire ) as GameObject;
		Transform  targetFireTransform = targetFireObj.transform;
		targetFireTransform.parent = m_targetTransform;
		ResetTransformHelper( targetFireTransform );
		m_targetFirePS = targetFireObj.GetComponent<ParticleSystem>();
		// Everything starts hidden and not emitting until the controller enters SHOT.
		m_targetFirePS.enableEmission = false;
		m_targetBlinkPS.enableEmission = false;
		m_targetObj.SetActive(false);
	}


	public Material RayMaterial
	{
		// Renderer.material returns this renderer's own instance. The setter lets both sides share
		// one.
		get{ return m_rayObj.GetComponent<Renderer>().material; }
		set{ m_rayObj.GetComponent<Renderer>().material = value; }
	}


	public void TargetMove( float in_value, float in_distance )
	{
		// The left side reverses progress and mirrors the depth, so the two targets sweep in
		// opposite directions.
		Vector2 patternDimension = m_propHolder.TargetPatternDimension;
		if( m_isLeft )
		{
			in_value = 1.0f - in_value;
			patternDimension.y = -patternDimension.y;
		}
								
		Vector3 targetPos = Vector3.zero;
		float patternNormalRadiusValue = in_value * 2.0f - 1.0f;
		// Progress 0..1 becomes -1..1, and the curve shapes depth by magnitude while keeping the
		// sign. For example, a value of 0.25 gives -0.5: x = dim.x*-0.5 and z = -dim.y*curve(0.5)
		// plus the distance.
		targetPos.z = patternDimension.y * m_propHolder.TargetMoveCurveY.Evaluate( Mathf.Abs( patternNormalRadiusValue ) ) * ( patternNormalRadiusValue < 0.0f ? -1.0f : 1.0f );
		targetPos.x = patternDimension.x * patternNormalRadiusValue;
		targetPos.z += in_distance;
		targetPos.y = 0.5f;

		m_targetTransform.localPosition = targetPos;
									
		// The gun and ray aim at the target. The ray's second point is then placed at the target
		// distance along its local z.
		m_gunTransform.LookAt( m_targetTransform );
		m_rayTransform.LookAt( m_targetTransform );

		Vector3 rayStartPosition = m_rayTransform.position;
		m_rayLenght = Vector3.Distance( rayStartPosition, m_targetTransform.position );
		m_rayLineRender.SetPosition( 1, new Vector3( 0.0f, 0.0f, m_rayLenght ) );
	}

	public void SaveCurrentRotationOfGun()
	{
		m_startGunRotation = m_gunTransform.localRotation;
	}

	public void MoveGunTransformByState( bool in_isBeforeShotMove, float in_distance, float in_value )
	{
		if( in_isBeforeShotMove == true )
		{
			// This aims the gun at the path's start point and reads back that rotation as the
			// goal. The blend from the saved rotation then replaces it within the same frame.
			TargetMove( 0.0f, in_distance );
			Quaternion targetRotation  = m_gunTransform.localRotation;
			m_gunTransform.localRotation = Quaternion.Lerp( m_startGunRotation, targetRotation, in_value );
		}
		else 
		{
			// After the shot the gun blends toward a fixed local yaw of 270 degrees.
			m_gunTransform.localRotation = Quaternion.Lerp( m_startGunRotation, Quaternion.Euler( 0.0f, 270.0f, 0.0f ), in_value );
			
		}
	}

	public void SetRayVisibility( bool in_isVisible )
	{
		m_rayObj.SetActive( in_isVisible );
	}

	public void SetTargetVisibility( bool in_isVisible )
	{
		m_targetObj.SetActive( in_isVisible );
	}

	public void SetTargetPSEmmit( bool in_emmit )
	{
		m_targetBlinkPS.enableEmission = in_emmit;
		m_targetFirePS.enableEmission  = in_emmit;
	}

	public void UpdateTarget( float in_value )
	{
	}

	public float RayLenght { get{ return m_rayLenght; } }
	
	void ResetTransformHelper( Transform in_transform )
	{
		in_transform.localRotation = Quaternion.identity;
		in_transform.localScale    = Vector3.one;
		in_transform.localPosition = Vector3.zero;
	}

	public void RayScale( float in_float ) 
	{
		// Start width is 0.3 times the curve value and end width is 0.5 times it.
		float outLine = 0.3f * in_float;
		float inLine  = 0.5f * in_float;
		m_rayLineRender.SetWidth( outLine, inLine );
	}
}
