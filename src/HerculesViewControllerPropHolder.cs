/*
 * Inspector values read by HerculesViewController: pool codes for the shield effects, the shield
 * wait time, child names inside the damage effect, and curves evaluated over the elapsed seconds
 * of the hammer effect.
 */
using UnityEngine;

public class HerculesViewControllerPropHolder : MonoBehaviour
{
	public string ShieldExplosionEffectPrefabCode;
	public string ShieldBeforeExplosionEffectPrefabCode;

	public float ShieldDiactivatedTime = 1.16f;
	
	public string DamageEffectPrefabCode;
	public string DamageFireName_part1;
	public string DamageFireName_part2;
	public string DamageParticleName;
	public Vector3 DamageEffectOffset;
	public float DamageEffectStartDelay;
	public float DamageEffectLenght;
	public AnimationCurve DamageFireTransparency;

	public AnimationCurve DamageFireScale_part1;
	public AnimationCurve DamageFireScale_part2;

}
