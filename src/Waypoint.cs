/*
 * Stores a waypoint as nine floats in one array, serialized by JsonFx under the key t, and reads
 * position, rotation, percent and angle from fixed slots. Equality compares position and rotation
 * and allows a small tolerance on percent and angle.
 */
using System;

using Pathfinding.Serialization.JsonFx;

using UnityEngine;

public class Waypoint: IEquatable<Waypoint> {
	
	const float Tolerance = 0.0001f;
	
	#region Waypoint fields
	[JsonName("t")] // ALWAYS set to 9 Length: Length = 3 (postion) + 4 (rotation) + 2 (percent & angle)
	public float[] targets = new float[9];
	#endregion
	
	#region Waypoint getters
	public Vector3 Position {
		get {
			return new Vector3(targets[0], targets[1], targets[2]);
		}
	}
	
	/// <summary>
	/// Slots 3 to 6 hold x, y, z and w in that order, matching the constructor.
	/// </summary>
	public Quaternion Rotation {
		get {
			return new Quaternion(targets[3], targets[4], targets[5], targets[6]);
		}
	}
	
	public float Percent {
		get {
			return targets[7];
		}
	}

	public float Angle {
		get {
			return targets[8];
		}
	}
	#endregion
	
	#region Waypoint contructors
	/// <summary>
	/// Leaves all nine values at zero.
	/// </summary>
	public Waypoint() { }
	
	public Waypoint(Vector3 position, float percent, Quaternion rotation, float angle) {
		targets[0] = position.x;
		targets[1] = position.y;
		targets[2] = position.z;
		targets[3] = rotation.x;
		targets[4] = rotation.y;
		targets[5] = rotation.z;
		targets[6] = rotation.w;
		targets[7] = percent;
		targets[8] = angle;
	}

	#endregion
	
	#region Waypoint comparison	
	public bool Equals(Waypoint obj) {
		if (object.ReferenceEquals(null, obj)) {
			return false;
		}
		
		if (object.ReferenceEquals(this, obj)) {
			return true;
		}
		
		// Percent and Angle count as equal when they differ by less than Tolerance, 0.0001;
		// Position and Rotation use their own Equals.
		return Position.Equals(obj.Position)
			&& Rotation.Equals(obj.Rotation)
			&& Mathf.Abs(Percent - obj.Percent) < Tolerance
			&& Mathf.Abs(Angle - obj.Angle) < Tolerance;
	}
	#endregion

	#region Waypoint string parser
	public override string ToString() {
		return string.Format("Position {0}, Rotation={1}, Percent=({2}), LookAngleTo=({3})", Position, Rotation, Percent, Angle); 
	}
	#endregion
}
