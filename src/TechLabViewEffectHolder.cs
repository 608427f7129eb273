/*
 * Holds references to the parts of the projector prefab. TechLabViewController takes its materials
 * from these parts and toggles ProjectorWorkGroup.
 */
using UnityEngine;

public class TechLabViewEffectHolder : MonoBehaviour 
{
	public GameObject 	ProjectorWorkGroup    = null;
	public GameObject	ProjectorGlowObj      = null;
	public GameObject	ProjectorRingAObj     = null;
	public GameObject	ProjectorRingBObj     = null;
	public GameObject	ProjectorRingCObj     = null;
	public GameObject	LensObj               = null;
	public GameObject	LensGlowObj           = null;
	public GameObject	ProjectorParticle     = null;
	public Transform    CrystalRootTransform  = null;
	
}
