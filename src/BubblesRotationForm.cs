/*
 * Each LateUpdate places a PureGUI widget at the screen point of an object's ground position,
 * pushed horizontally toward the camera by zoom_scale[width - 1]. The widget's original scale is
 * restored on disable.
 */
using PureGUI;
using UnityEngine;

public class BubblesRotationForm : MonoBehaviour
{
	public Transform obj_transform;

	public PureWidget Obj;

	public Vector3 bubble_offset;

	private Vector3 _initialScale;

	public int width;

	public float[] zoom_scale;

	public float finalOffsetY = 90f;

	public float finalScaleAmp = 1f;

	private void OnEnable()
	{
		_initialScale = Obj.transform.localScale;
	}

	private void OnDisable()
	{
		Obj.transform.localScale = _initialScale;
	}

	private void LateUpdate()
	{
		// width must lie between 1 and the length of zoom_scale because it indexes width - 1.
		// Otherwise, or with no target, the component switches itself off.
		if (obj_transform == null || zoom_scale.Length < width || width == 0)
		{
			base.gameObject.SetActive(false);
			return;
		}
		Vector3 vector = GameCamera.get.transform.position - GameCamera.get.viewControl.mainCamera.transform.position;
		vector.y = 0f;
		vector.Normalize();
		vector *= zoom_scale[width - 1];
		Vector3 groundPosition = obj_transform.position;
		groundPosition.y = 0f;
		Vector3 screenPoint = GameCamera.get.viewControl.mainCamera.WorldToScreenPoint(groundPosition + vector);
		screenPoint.y -= finalOffsetY / PureCamera.Instance.AspectDPI;
		// A point behind the camera sends the widget far off screen; a point below the screen
		// bottom flips the offset to the object's far side.
		if (screenPoint.z < 0f)
		{
			screenPoint.x = -10000f;
			screenPoint.y = -10000f;
		}
		else if (screenPoint.y < 0f)
		{
			vector *= -1f;
			screenPoint = GameCamera.get.viewControl.mainCamera.WorldToScreenPoint(groundPosition + vector);
		}
		Obj.transform.localScale = _initialScale * finalScaleAmp;
		Obj.Transform.X = (screenPoint.x - PureCamera.Instance.ScreenWidth / 2f) * PureCamera.Instance.AspectDPI;
		Obj.Transform.Y = (PureCamera.Instance.ScreenHeight / 2f - screenPoint.y) * PureCamera.Instance.AspectDPI;
		Obj.Transform.UpdateTransform();
	}
}
