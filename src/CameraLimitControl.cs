/*
 * Clamps a camera drag target into a rectangle on the ground. The x limits apply to the vector's
 * x, and the y limits apply to its z. Awake only logs reversed ranges, and the clamp still runs
 * with them.
 */
using UnityEngine;

public class CameraLimitControl : MonoBehaviour {

	public MinMax x = new MinMax(-16, 16);
	public MinMax y = new MinMax(-16, 16);

	// Use this for initialization
	void Awake () 
	{
		if (x.min > x.max)
		{
			fxLog.Error(this, "Error, CameraLimitControl, (x.min > x.max)");
		}
		
		if (y.min > y.max)
		{
			fxLog.Error(this, "Error, CameraLimitControl, (y.min > y.max)");
		}
	}
	
	public void UpdateLimits( ref Vector3 dragTarget)
	{
		Vector3 dragToCheck = dragTarget;
		
		if (dragToCheck.x < x.min)
			dragToCheck.x = x.min;
		else if (dragToCheck.x > x.max)
			dragToCheck.x = x.max;
		
		// The y limits clamp the z axis. The height component passes through unchanged.
		if (dragToCheck.z < y.min)
			dragToCheck.z = y.min;
		else if (dragToCheck.z > y.max)
			dragToCheck.z = y.max;

		dragTarget = dragToCheck;
	}
}
