using UnityEngine;

/// <summary>
/// Billboard rotations for flat effect sprites. A laser group is a flat strip along its local z
/// axis whose width lies on local y, so it is turned about z until its face (local x) points at
/// the camera.
/// </summary>
public static class TransformHelper
{
	/// <summary>
	/// Turns the sprite to face the screen: it takes the camera's rotation.
	/// </summary>
	public static void RotateBillboard(Transform transform, Transform cameraTransform)
	{
		if (transform == null || cameraTransform == null)
		{
			return;
		}
		transform.rotation = cameraTransform.rotation;
	}

	/// <summary>
	/// Keeps the strip's direction (its forward) and turns it about that axis toward the camera.
	/// </summary>
	public static void RotateLaserGroupBillboard(Transform laserTransform, Transform cameraTransform)
	{
		if (laserTransform == null || cameraTransform == null)
		{
			return;
		}
		laserTransform.rotation = FaceCameraAboutAxis(laserTransform.rotation, laserTransform.position, cameraTransform.position);
	}

	/// <summary>
	/// Points the strip along the given rotation's forward, then turns it about that axis toward
	/// the camera.
	/// </summary>
	public static void RotateLaserGroupBillboardWithLocalRotation(Transform laserTransform, Transform cameraTransform, Quaternion rotation)
	{
		if (laserTransform == null || cameraTransform == null)
		{
			return;
		}
		laserTransform.rotation = FaceCameraAboutAxis(rotation, laserTransform.position, cameraTransform.position);
	}

	/// <summary>
	/// A rotation with the same forward as the given one whose right axis points at the camera:
	/// up = forward x toCamera makes right = up x forward the part of toCamera across the axis.
	/// </summary>
	private static Quaternion FaceCameraAboutAxis(Quaternion rotation, Vector3 position, Vector3 cameraPosition)
	{
		Vector3 forward = rotation * Vector3.forward;
		Vector3 up = Vector3.Cross(forward, cameraPosition - position);
		if (up.sqrMagnitude < 1e-8f)
		{
			// Looking straight along the strip: no turn gives a better view.
			return rotation;
		}
		return Quaternion.LookRotation(forward, up);
	}
}
