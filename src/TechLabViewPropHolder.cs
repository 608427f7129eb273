/*
 * Tuning values for the lab effects. TechLabViewController reads the colors, the ring and glow
 * alpha multipliers, the glow offset speed and the LensGlowFocus curve.
 */
using UnityEngine;

public class TechLabViewPropHolder : MonoBehaviour 
{
	/// <summary>
	/// IdleColor is used for None and for any type without its own color.
	/// </summary>
	public Color IdleColor;
	public Color EntityColor;
	public Color ImpulseColor;
	public Color SpiritColor;
	public Color ShadowColor;

	public float RingInearAlphaMultiplier  = 0.5f;
	public float GlowAlphaMultiplier       = 0.5f;
	public float ProjectorGlowOffsetSpeed  = 1.0f;
	public float Color1AlphaMultiplier     = 0.5f;

	public float DropFadeInAnimationTime   = 1.0f;

	public float RotateSpeedMultiplier     = 1.0f;
	public float EnergyExplosionTime       = 9.8f;

	public float WorkingRotationChangeSpeed   = 0.25f;

	public float SmallWaveSize  = 3.0f;
	public float MiddleWaveSize = 4.0f;
	public float BigWaveSize    = 5.0f;

	public float GodRayParticleSpeed        = -3.0f;
	public float GodRayParticlePosReclaim   = 7.0f;
	public float GodRayParticlePosDrop    	= 0.0f;
	public float GodRayParticleEmissionRateDrop = 50.0f;

	/// <summary>
	/// The time of the last key sets the loop length of the lens phase, so the curve must have at
	/// least one key.
	/// </summary>
	public AnimationCurve LensGlowFocus          = null;
	public AnimationCurve RotateSpeedMultiplierCurve = null;
}
