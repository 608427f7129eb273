/*
 * Holds the four curves sampled with elapsed seconds, the per-resource lag and the total animation
 * length.
 */
using UnityEngine;

public class ResourcesLootAnimationCommonProp : MonoBehaviour 
{
    public AnimationCurve AnimationIconScaleFactor;
    public AnimationCurve AnimationIconFadeFactor;

    public AnimationCurve AnimationBlickScaleFactor;
    public AnimationCurve AnimationBlickFadeFactor;

    public float ResourceAnimationLag = 0.5f;
    public float ResourceAnimationTimeLenght = 2.0f;
}
