/*
 * Scene references inside the core prefab that PrismaticRayViewController scales, rotates,
 * recolours and toggles. The single-target parts and the multi-target core objects are shown
 * alternately by SetAttackMode.
 */
using UnityEngine;

public class PrismaticRayViewCoreHolder : MonoBehaviour {
    public Transform LaserGroupTransform;
    public Transform LaserRayGroupTransform;
    public Transform OreolGroupTransform;

    public Transform DamageEffectTransform;

    public GameObject OuterRayObj;
    public GameObject InearRayObj;
    public GameObject StartRayObj;
    public GameObject CoreGlowObj;
    public GameObject CoreObj;

    public GameObject OreolFronFaceRayObj;
    public GameObject OreolBackFaceRayObj;
    public GameObject OreolGlowObj;

    public GameObject CoreCenterObj;

    public GameObject MultiCoreObj;
    public GameObject MultiCoreCenterObj;
}
