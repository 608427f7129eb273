/*
 * Holds a plate map asset with normal and destroyed plate materials.
 */
using UnityEngine;

public class BackLayerCustomPlateProp : MonoBehaviour
{
	public TextAsset CustomPlateMap;
	public Material PlateMaterial;
	public Material DestroyedPlateMaterial;
}
