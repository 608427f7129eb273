/*
 * Holds fill-stage settings only; ExecuteInEditMode lets it run in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class FillStages : MonoBehaviour
{
	public bool UseHeights;
	public float MaxHeight;
	public float MinHeight;
	public Transform[] FillingStages;
}
