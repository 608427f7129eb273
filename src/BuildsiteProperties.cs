/*
 * Holds inspector-set references for a build site: the Animation component, the names of its
 * first- and second-stage deploy, work, beam and wait clips, and two dust effect roots.
 */
using UnityEngine;

public class BuildsiteProperties : MonoBehaviour
{
	public Animation AnimationItem;

	public string FirstStageDeployAnimation;

	public string[] FirstStageWorkAnimations;

	public int FirstStageWorkAnimationCountToPlay = 2;

	public string SecondStageDeployAnimation;

	public string[] SecondStageWorkAnimations;

	public string MoveBeamsDownAnimation;

	public string MoveBeamsUpAnimation;

	public string SecondStageWaitAnimation;

	public GameObject DustEffectRootMid;

	public GameObject DustEffectRootBig;
}
