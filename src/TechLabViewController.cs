/*
 * Builds and drives a projector-and-lens effect whose color follows the StatueType. Awake
 * instantiates the projector prefab under LensRoot and caches its materials. It reads tuning
 * values from the prop holder prefab's component without instantiating that prefab. Update scrolls
 * the projector glow texture and plays the lens glow curve in a loop while the projector is
 * working. SetColorAndWorkingByCrystalType switches the working state and recolors the cached
 * materials. Because the ring materials are shared, one color write reaches all three rings.
 */
using UnityEngine;

public class TechLabViewController : MonoBehaviour 
{
	public GameObject TechLabViewProjectorHolderPref = null;
	public GameObject TechLabViewPropHolderPref = null;
	public Transform  LensRoot = null;

	public bool testInitForPreview = false;
	public StatueType Type = StatueType.None;

	TechLabViewEffectHolder m_effectHolder = null;
	TechLabViewPropHolder   m_propHolder   = null;

	Material m_ProjectorGlowMat    = null;
	Material m_ProjectorRingMat    = null;
	Material m_LensMat             = null;
	Material m_LensGlowMat         = null;
	Material m_ProjectorParticleMat = null;

	int      m_tintColorShaderPropID;
	int      m_distantSecondColorShaderPropID;
	int		 m_lensGlowPhaseShaderPropID;
	float	 m_lensGlowPhaseAnimationLenght  = 0.0f;

	float    m_currentProjectorGlowOffset    = 0.0f;
	float	 m_currentLensPhaseValue         = 0.0f;

	bool	 m_isWorking					 = true;

	void Awake()
	{
		GameObject newInstanceObj = GameObject.Instantiate( TechLabViewProjectorHolderPref ) as GameObject;
		newInstanceObj.transform.parent = LensRoot;
		newInstanceObj.transform.localRotation = Quaternion.identity;
		newInstanceObj.transform.localScale    = Vector3.one;
		newInstanceObj.transform.localPosition = Vector3.zero;

		m_effectHolder = newInstanceObj.GetComponent<TechLabViewEffectHolder>();
		// Components are read from the prefab asset itself, so every controller using the same
		// prefab sees the same tuning values.
		m_propHolder   = TechLabViewPropHolderPref.GetComponent<TechLabViewPropHolder>();

		m_tintColorShaderPropID          = Shader.PropertyToID("_TintColor" );
		m_distantSecondColorShaderPropID = Shader.PropertyToID("_Color2");
		m_lensGlowPhaseShaderPropID      = Shader.PropertyToID("_PhaseValue");

		SetupElementMaterials();

		// The loop length is the time of the curve's last key, so LensGlowFocus needs at least one
		// key. With keys at 0 and 1.5 the phase runs from 0 to 1.5 and wraps.
		m_lensGlowPhaseAnimationLenght = m_propHolder.LensGlowFocus.keys[m_propHolder.LensGlowFocus.length - 1].time;

	}

	void OnEnable()
	{
		// Both animations restart from zero each time the object is enabled.
		m_currentProjectorGlowOffset = 0.0f;
		m_currentLensPhaseValue      = 0.0f;
	}

	void Update()
	{
		if( m_isWorking == true )
		{
			float deltaTime = Time.deltaTime;
			m_currentProjectorGlowOffset += deltaTime * m_propHolder.ProjectorGlowOffsetSpeed;
			// The offset wraps into 0..1. With speed 1, a value of 0.98 plus a delta of 0.05 gives
			// 1.03, which becomes 0.03.
			if( m_currentProjectorGlowOffset > 1.0f ) 
				m_currentProjectorGlowOffset -= 1.0f;
			m_ProjectorGlowMat.mainTextureOffset = new Vector2( 0.0f, m_currentProjectorGlowOffset );

			m_currentLensPhaseValue += deltaTime;
			// Subtracting, rather than resetting to zero, keeps the time that went past the end.
			// With a length of 1.5, a phase of 1.6 becomes 0.1.
			if( m_currentLensPhaseValue > m_lensGlowPhaseAnimationLenght )
			{
				m_currentLensPhaseValue -= m_lensGlowPhaseAnimationLenght;
			}
			float phaseValue = m_propHolder.LensGlowFocus.Evaluate( m_currentLensPhaseValue );
			m_LensGlowMat.SetFloat( m_lensGlowPhaseShaderPropID, phaseValue );
		}
	}

	public void SetColorAndWorkingByCrystalType( StatueType in_type )
	{
		// If the effect holder or its work group is missing, nothing changes, including
		// m_isWorking.
		if( m_effectHolder == null || m_effectHolder.ProjectorWorkGroup == null ) return;

		// None turns the projector off. Any other type turns it on.
		m_isWorking = in_type != StatueType.None;
		m_effectHolder.ProjectorWorkGroup.SetActive( m_isWorking );

		// Types without a case below keep IdleColor. For None, only the lens material is
		// recolored, and the projector materials keep their last colors.
		Color chargerColor = m_propHolder.IdleColor;
		if( m_isWorking == true )
		{
			switch( in_type )
			{
				case StatueType.Entity:  chargerColor = m_propHolder.EntityColor; break;
				case StatueType.Impulse: chargerColor = m_propHolder.ImpulseColor; break;
				case StatueType.Spirit:  chargerColor = m_propHolder.SpiritColor; break;
				case StatueType.Shadow:  chargerColor = m_propHolder.ShadowColor; break;
			}

			//	Set colors
			m_ProjectorGlowMat.color = chargerColor;
			// Rings B and C share this material (see SetupElementMaterials), so all three rings
			// take the color.
			m_ProjectorRingMat.color = chargerColor;
			m_LensGlowMat.color      = chargerColor;
			m_ProjectorParticleMat.SetColor( m_tintColorShaderPropID, chargerColor );


			Color distantOfRing = chargerColor;
			// Only alpha is scaled for the ring's _Color2. For example, alpha 1 with a multiplier
			// of 0.5 gives 0.5.
			distantOfRing.a *= m_propHolder.RingInearAlphaMultiplier;
			m_ProjectorRingMat.SetColor( m_distantSecondColorShaderPropID, distantOfRing );
			
				
			Color glowColor = chargerColor;
			glowColor.a *= m_propHolder.GlowAlphaMultiplier;
			// This overwrites the glow color set above with an alpha-scaled copy, so the glow ends
			// up more transparent than the rings.
			m_ProjectorGlowMat.color = glowColor;
		}
		m_LensMat.color = chargerColor;
	}

	void SetupElementMaterials()
	{
		//  Set up materials
		m_ProjectorGlowMat = m_effectHolder.ProjectorGlowObj.renderer.material;
		// Renderer.material returns a per-renderer instance, so edits here do not touch the shared
		// asset.
		m_ProjectorRingMat = m_effectHolder.ProjectorRingAObj.renderer.material;
		
		// Assigning ring A's instance to rings B and C lets one material drive all three.
		m_effectHolder.ProjectorRingBObj.renderer.material = m_ProjectorRingMat;
		m_effectHolder.ProjectorRingCObj.renderer.material = m_ProjectorRingMat;
		
		m_LensMat  			  = m_effectHolder.LensObj.renderer.material;
		m_LensGlowMat 		  = m_effectHolder.LensGlowObj.renderer.material;
		m_ProjectorParticleMat = m_effectHolder.ProjectorParticle.renderer.material;

		// Putting the lens one render queue below its glow makes the lens draw before the glow.
		m_LensMat.renderQueue = m_LensGlowMat.renderQueue - 1; 
	}
}
