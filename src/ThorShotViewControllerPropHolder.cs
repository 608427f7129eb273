/*
 * Tuning values for ThorShotViewController. StartFireDelay and FireTimeLenght split its 2.5 second
 * timeline, and ThorShotEffectPartsArray is indexed by EffectPartsIndex.
 */
using UnityEngine;

public class ThorShotViewControllerPropHolder : MonoBehaviour
{
	public Vector2          TargetPatternDimension = new Vector2( 0.0f, 0.0f );
	public AnimationCurve   TargetMoveCurveY;
	public float            StartFireDelay = 0.0f;
	public float            FireTimeLenght = 0.0f;
	
	public float            InlineShapeScale = 1.0f;
	public float            OutlineShapeScale = 1.0f;
	public float            InlineShapeMoveSpeed = 1.0f;
	public float            OutlineShapeMoveSpeed = 1.0f;
	
	public AnimationCurve   RayScaleWhileFireCurve;
	
	public ThorShotEffectParts[] ThorShotEffectPartsArray = null;
}

/// <summary>
/// The prefabs for one shot variant. The x of RayOffset is mirrored for the left gun.
/// </summary>
[System.Serializable]
public class ThorShotEffectParts
{
	public GameObject	Ray	   		= null;
	public Vector3      RayOffset   = Vector3.zero;
	public GameObject   TargetFire  = null;
	public GameObject   TargetBlink = null;
}
