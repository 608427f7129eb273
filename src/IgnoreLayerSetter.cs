/*
 * Empty marker component with no fields or behavior.
 */
using UnityEngine;

public class IgnoreLayerSetter : MonoBehaviour {
}
