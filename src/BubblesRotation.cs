/*
 * Registers the component with the camera's bubble rotator while it is enabled, and orders bubbles
 * by DistanceToCamera so that nearer bubbles sort first. The comparison operators and Equals all
 * go through that distance, so two distinct bubbles at the same distance compare as equal.
 */
using System;
using PureGUI;
using UnityEngine;

public class BubblesRotation : MonoBehaviour, IComparable
{
	private const float MIN_SCALE = 0.35f;

	private const float MAX_SCALE = 1f;

	private Transform m_parentTransform;

	public bool AutoScaling = true;

	public bool m_parentExist;

	public Vector3 no_obj_transform_position;

	public PureWidget Obj;

	public Vector3 bubble_offset;

	public float DistanceToCamera;

	public Transform obj_transform
	{
		get
		{
			return m_parentTransform;
		}
		set
		{
			m_parentTransform = value;
			// Keeps ParentExist in step with whether a transform is assigned.
			m_parentExist = value != null;
		}
	}

	public bool ParentExist
	{
		get
		{
			return m_parentExist;
		}
	}

	public int CompareTo(object obj)
	{
		BubblesRotation bubblesRotation = obj as BubblesRotation;
		// Any argument that isn't a BubblesRotation makes this instance compare greater.
		if (object.ReferenceEquals(null, bubblesRotation))
		{
			return 1;
		}
		// Ascending by distance: a distance of 3 compared against 5 gives -1.
		if (bubblesRotation.DistanceToCamera > DistanceToCamera)
		{
			return -1;
		}
		if (bubblesRotation.DistanceToCamera < DistanceToCamera)
		{
			return 1;
		}
		return 0;
	}

	public static int Compare(BubblesRotation left, BubblesRotation right)
	{
		// The same reference, including both null, gives 0, and a null left is less than anything.
		// A null right reaches CompareTo, which returns 1, so bubble == null is false for a
		// non-null bubble.
		if (object.ReferenceEquals(left, right))
		{
			return 0;
		}
		if (object.ReferenceEquals(left, null))
		{
			return -1;
		}
		return left.CompareTo(right);
	}

	public bool Equals(BubblesRotation other)
	{
		if (object.ReferenceEquals(null, other))
		{
			return false;
		}
		if (object.ReferenceEquals(this, other))
		{
			return true;
		}
		return CompareTo(other) == 0;
	}

	public override bool Equals(object obj)
	{
		if (object.ReferenceEquals(null, obj))
		{
			return false;
		}
		if (object.ReferenceEquals(this, obj))
		{
			return true;
		}
		if (obj.GetType() != typeof(BubblesRotation))
		{
			return false;
		}
		return Equals((BubblesRotation)obj);
	}

	public override int GetHashCode()
	{
		return base.GetHashCode();
	}

	public void OnEnable()
	{
		PureCamera.Instance.GetRotator().AddBubble(this);
	}

	public void OnDisable()
	{
		PureCamera.Instance.GetRotator().RemoveBubble(this);
	}

	public static bool operator ==(BubblesRotation left, BubblesRotation right)
	{
		return Compare(left, right) == 0;
	}

	public static bool operator !=(BubblesRotation left, BubblesRotation right)
	{
		return !(left == right);
	}

	public static bool operator <(BubblesRotation left, BubblesRotation right)
	{
		return Compare(left, right) < 0;
	}

	public static bool operator >(BubblesRotation left, BubblesRotation right)
	{
		return Compare(left, right) > 0;
	}
}
