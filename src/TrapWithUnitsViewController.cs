/*
 * Switches trap visuals between ground and air defence using particle systems. SetTrapMode first
 * captures one template particle from each system, then enables one mode's objects. Air mode emits
 * a glow at every configured position and pauses the system so the glows hold still. Ground mode
 * emits an arrow and a glow at one position per pulse and cycles through the positions on a timer.
 * When UnscaledDeltaTime is set, which OnGUISetupImpl does, the timer uses unscaled time and both
 * ground systems are advanced with Simulate.
 */
using UnityEngine;

public class TrapWithUnitsViewController : EffectsControllerBase 
{
	public GameObject 		AirPlafonObj        = null;
	public ParticleSystem	AirPlafonGlowPS     = null;
	public Vector3[] 		AirPlafonGlowPositions = null;
	
	public ParticleSystem	GroundLightArrowPS  = null;
	public ParticleSystem	GroundLightGlowPS   = null;
	public Vector3[]		GroundLightArrowPositions = null;

	bool								 m_isInit   				   = false;
	/// <summary>
	/// These templates are filled from a real emitted particle, so each Emit reuses the system's
	/// default particle values.
	/// </summary>
	ParticleSystem.Particle				m_airPlafonGlowParticleRef 	   = new ParticleSystem.Particle();
	ParticleSystem.Particle				m_groundLightArrowParticleRef  = new ParticleSystem.Particle();
	ParticleSystem.Particle				m_groundLightGlowParticleRef   = new ParticleSystem.Particle();
	TRAP_MODE_ENUM						m_currentMode				   = TRAP_MODE_ENUM.TURN_OFF;
	float								m_currentAirArrowLifeTime       = 0.0f;
	float								m_groundLightArrowPulseTime     = 0.0f;

	int									m_currentArrowLightIndex	   = 0;
	public	bool 						UnscaledDeltaTime			   = false;

	public void SetTrapMode( TRAP_MODE_ENUM in_mode )
	{
		TryInit();
		m_currentMode = in_mode;


		SetActiveGroundLight(	m_currentMode == TRAP_MODE_ENUM.GROUND_DEFENCE );
		SetActiveAirPlafons(	m_currentMode == TRAP_MODE_ENUM.AIR_DEFENCE );
	}
	
	void TryInit()
	{
		if( m_isInit == true ) return;
		m_isInit = true;
		
		m_airPlafonGlowParticleRef     = GetReferenceParticleFromSystem( AirPlafonGlowPS );
		
		m_groundLightArrowParticleRef  = GetReferenceParticleFromSystem( GroundLightArrowPS );
		m_groundLightGlowParticleRef   = GetReferenceParticleFromSystem( GroundLightGlowPS );
		
		// The arrow template is turned 90 degrees about the left axis before any emission.
		m_groundLightArrowParticleRef.axisOfRotation = Vector3.left;
		m_groundLightArrowParticleRef.rotation = 90.0f;
		// One arrow is emitted per start lifetime of the arrow system.
		m_groundLightArrowPulseTime = GroundLightArrowPS.startLifetime;
	}

	void OnEnable()
	{
		// Reapplies the stored mode, which rebuilds the particles after the object is enabled
		// again.
		this.SetTrapMode( m_currentMode );
	}

	void Update()
	{
		if( m_currentMode == TRAP_MODE_ENUM.GROUND_DEFENCE  )
		{
			if(UnscaledDeltaTime)
			{
				m_currentAirArrowLifeTime += Time.unscaledDeltaTime;
				GroundLightArrowPS.Simulate(Time.unscaledDeltaTime,false,false);
				GroundLightGlowPS.Simulate(Time.unscaledDeltaTime,false,false);
			}
			else
				m_currentAirArrowLifeTime += Time.deltaTime;

			// With a pulse of 0.8 and about 0.3 seconds per frame, the third frame reaches 0.9,
			// emits, and resets to zero. The leftover time is dropped.
			if( m_currentAirArrowLifeTime >= m_groundLightArrowPulseTime )
			{
				m_currentAirArrowLifeTime = 0.0f;
				EmitNextArrowLight();
			}
		}
	}

	void SetActiveAirPlafons( bool in_isActive )
	{
		AirPlafonObj.SetActive( in_isActive );
		AirPlafonGlowPS.gameObject.SetActive( in_isActive );
		
		if( in_isActive == true ) 
		{
			// Clearing first avoids stacking glows when air mode is applied more than once.
			AirPlafonGlowPS.Clear();
			for( int i = 0; i < AirPlafonGlowPositions.Length; ++i )
			{
				m_airPlafonGlowParticleRef.position = AirPlafonGlowPositions[i];
				AirPlafonGlowPS.Emit(m_airPlafonGlowParticleRef);
			}
			// Pausing holds the emitted glows in place. OnDestroyImpl resumes them.
			AirPlafonGlowPS.Pause();
		}
		
	}

	void SetActiveGroundLight( bool in_isActive )
	{
		AirPlafonObj.SetActive( in_isActive );
		GroundLightArrowPS.Clear();
		GroundLightGlowPS.Clear();
		GroundLightArrowPS.gameObject.SetActive( in_isActive );
		GroundLightGlowPS.gameObject.SetActive(  in_isActive );
		
		if( in_isActive == true )
		{
			EmitNextArrowLight();
		}
	}
	
	void EmitNextArrowLight()
	{
		// The index cycles through the positions, so with three positions it goes 0, 1, 2, 0.
		// GroundLightArrowPositions must not be empty.
		Vector3 nextPos = GroundLightArrowPositions[ m_currentArrowLightIndex ];
		m_groundLightArrowParticleRef.position = nextPos;
		m_groundLightGlowParticleRef.position  = nextPos;
		
		GroundLightArrowPS.Emit( m_groundLightArrowParticleRef );
		GroundLightGlowPS.Emit(  m_groundLightGlowParticleRef  );
		
		m_currentArrowLightIndex++;
		if( m_currentArrowLightIndex >= GroundLightArrowPositions.Length ) m_currentArrowLightIndex = 0;
	}
	

	static ParticleSystem.Particle GetReferenceParticleFromSystem( ParticleSystem in_particleSystem )
	{
		ParticleSystem.Particle result;
		
		ParticleSystem.Particle[] refAr = new ParticleSystem.Particle[1];
		// The system is cleared, emits one particle, copies it back, and is cleared again, so it
		// is left empty.
		in_particleSystem.Clear();
		in_particleSystem.Emit(1);
		in_particleSystem.GetParticles( refAr );
		result = refAr[0];
		
		in_particleSystem.Clear();
		
		return result;
	}
	
	public override void OnGUISetupImpl( MapObject in_logicMapObject )
	{
		// The flag is set before the cast, so even a non-trap object switches to unscaled time
		// while keeping the current mode.
		UnscaledDeltaTime = true;

		TrapWithUnitsBattleMapObject castedLogicObject = in_logicMapObject as TrapWithUnitsBattleMapObject;
		if( castedLogicObject == null ) return;
		
		bool isAirMode = castedLogicObject.CanAttackAir();
		this.SetTrapMode( isAirMode ? TRAP_MODE_ENUM.AIR_DEFENCE : TRAP_MODE_ENUM.GROUND_DEFENCE );
	}

	public override void OnDestroyImpl()
	{
		// Air mode resumes its paused glows. Ground mode switches to TURN_OFF, which stops Update
		// from emitting arrows.
		switch( m_currentMode )
		{
			case TRAP_MODE_ENUM.AIR_DEFENCE:
				AirPlafonGlowPS.Play();
				break;
			case TRAP_MODE_ENUM.GROUND_DEFENCE:
				m_currentMode = TRAP_MODE_ENUM.TURN_OFF;
				break;
		}
	}

	public enum TRAP_MODE_ENUM
	{
		TURN_OFF,
		GROUND_DEFENCE,
		AIR_DEFENCE
	}	
}
