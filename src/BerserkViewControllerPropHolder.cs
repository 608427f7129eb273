/*
 * Inspector-set data read by BerserkViewController: attack names paired by index with their sounds
 * and trace clips, blade scale timing, blade sound names, the idle animation name and per-blade
 * idle on and off times.
 */
using UnityEngine;

public class BerserkViewControllerPropHolder : MonoBehaviour
{
	public string[] AttackAnimationName;

	public string[] AttackAnimationSoundName;

	public float[] BladeTurnOnScaleDelayAttack;

	public AnimationClip[] TraceAttackClip;

	public float BladeTurnOffScaleDelay;

	public float BladeScaleTimeLenght;

	public string BladeTurnOnSoundName;

	public string BladeTurnOffSoundName;

	public string BladeIbleAnimationName;

	public float IdleBladeOnL;

	public float IdleBladeOnR;

	public float IdleBladeOffL;

	public float IdleBladeOffR;
}
