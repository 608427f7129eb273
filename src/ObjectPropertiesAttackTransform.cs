/*
 * Inspector-set transform arrays split by ground and air target: shot points, per-attack and
 * continuous attack transforms, plus a prefab reference for common attack info.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ObjectPropertiesAttackTransform : MonoBehaviour
{
    [SerializeField]
    public Transform[] GroundShotPoints;
    [SerializeField]
    public Transform[] AirShotPoints;
  
    [SerializeField]
    public Transform[] GroundAttackTransformsEveryAttack;
    [SerializeField]
    public Transform[] AirAttackTransformsEveryAttack;
    [SerializeField]
    public Transform[] GroundAttackTransformsContinuous;
    [SerializeField]
    public Transform[] AirAttackTransformsContinuous;

    [SerializeField]
    public GameObject PrefubWithCommonAttackInfo;
}
