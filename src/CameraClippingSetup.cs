using UnityEngine;
using PureGUI;

public class CameraClippingSetup : MonoBehaviour {
	// Область видимости камеры, удобно настраивать из инспектора.
	public Rect Area = new Rect();
	
	private Camera _camera;
	private bool _needToSetClippingMask = false;
	
	private void Awake() {
		_camera = gameObject.GetComponent<Camera>();
	}
	
	private void Start() {
	}
	
	private void OnEnable() {
		// Clipping is applied once per enable, in LateUpdate, after the other components have set
		// up.
		_needToSetClippingMask = true;
	}
	
	private void LateUpdate() {
		if (_needToSetClippingMask) {
			_needToSetClippingMask = false;
			
			SetScissorRect(ConvertRect(new Vector3(), Area));
		}
	}
	
	// Преобразуем точку отсчета в Screen координаты начиная с центра (PureGUI, UGUI) и с лева, сверху (GUI)
	private Rect ConvertRect(Vector3 position, Rect rect) {
		if (PureCamera.IsInstantiated) {
			// PureCamera units are divided by AspectDPI to get screen pixels.
			position.x = position.x / PureCamera.Instance.AspectDPI;
			position.y = position.y / PureCamera.Instance.AspectDPI;
			rect.x = rect.x / PureCamera.Instance.AspectDPI;
			rect.y = rect.y / PureCamera.Instance.AspectDPI;
			rect.width = rect.width / PureCamera.Instance.AspectDPI;
			rect.height = rect.height / PureCamera.Instance.AspectDPI;
			fxLog.Warn(this, "PureCamera.Instance.AspectDPI = " + PureCamera.Instance.AspectDPI);
		}

		// Area is measured from the screen centre, with y pointing up; the result is a normalised
		// viewport rect. Example: on a 1000x800 screen, Area (-100,-50,200,100) becomes
		// (0.4,0.4,0.2,0.125).
		rect.x = position.x + Screen.width / 2 + rect.x;
		rect.y = Screen.height / 2 - rect.height - rect.y + position.y;		

		return new Rect() {
			x = rect.x / Screen.width,
			width = rect.width / Screen.width,
			y = rect.y / Screen.height,
			height = rect.height / Screen.height
		};
	}
	
	public void SetScissorRect(Rect rect) {
		if (_camera != null) {
			// 1. Set the size of the Camera projection matrix to 100%
			_camera.rect = new Rect(0, 0, 1, 1);
			// The projection must be reset at full viewport before it is read; otherwise a
			// previous clip would be compounded.
			_camera.ResetProjectionMatrix();
        
			// 2. Save the projection matrix
			Matrix4x4 linear = _camera.projectionMatrix;
        
			// 3. Set the size of the Camera surface to the visible (in part) part of the screen
			_camera.rect = rect;

			// 4. Since the normal Matrix4x4 transform is "masked" by the visible part of the camera, 
			// we need to create a scale matrix to make the projection visible.
			Matrix4x4 presc = Matrix4x4.TRS (new Vector3 (rect.x, rect.y, 0), Quaternion.identity, new Vector3 (rect.width, rect.height, 1));
			// prescInv undoes the viewport squeeze. A zero width or height divides by zero.
			Matrix4x4 prescInv = Matrix4x4.TRS (new Vector3(1.0f / rect.width - 1f, 1.0f / rect.height - 1f, 0), Quaternion.identity, new Vector3 (1.0f / rect.width, 1.0f / rect.height, 1));

			// 5. Reset the offset of the projection matrix, since the projection matrix is always build as the camera is centered in the mid.
			// We are unable to do it in the Step 4 as it will compress the projection, so we need to seperatly reset it.
			// Because it's an offset, we need to multiply it by two to shift twice as much so even if it was compressed it will shift instead of compress.
			Matrix4x4 postos = Matrix4x4.TRS (new Vector3 (- rect.x * 2 / rect.width, - rect.y * 2 / rect.height, 0), Quaternion.identity, Vector3.one);
        
			// 6. Apply the new matrix.
			_camera.projectionMatrix = postos * (prescInv) * linear;
		}
	}
	
    void OnDrawGizmos() {
        Gizmos.color = Color.red;
        // Mirrors ConvertRect's y flip so the gizmo shows the clipped area.
        Gizmos.DrawWireCube(new Vector3(Area.width / 2 + Area.xMin, -(Area.height / 2 + Area.yMin), transform.position.z), new Vector3(Area.width, Area.height, 0));
    }
}
