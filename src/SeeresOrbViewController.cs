/*
 * Adds one inspector-set body transform to EffectsControllerBase; it holds data only.
 */
using UnityEngine;

public class SeeresOrbViewController : EffectsControllerBase
{
	public Transform BodyTransform;
}
