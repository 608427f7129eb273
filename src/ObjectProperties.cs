/*
 * Holds inspector links to an object's main, rotation and vertical rotation transforms, in edit
 * mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ObjectProperties : MonoBehaviour 
{
	public Transform MainTransform;
	public Transform RotationTransform;
	public Transform VerticalRotationTransform;
}
