/*
 * References inside the hero-place effect prefab: the particles, plate, per-state objects,
 * per-state colors and pulse curve.
 */
using UnityEngine;

public class HeroplaceEffectTransformHolder : MonoBehaviour
{
	public ParticleSystem PlateCircleParticle;
	public ParticleSystem UpCircleParticle;
	
	public Renderer PulsePlateRenderer;
	
	public GameObject HealParticleObj;
	public GameObject UpgradeParticleObj;
	public GameObject SleepParticleObj;
	
	public Color HealColor;
	public Color UpgradeColor;
	public Color SleepColor;
	
	public AnimationCurve PulseOpacityCurve;
}
