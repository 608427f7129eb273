/*
 * Gives every enabled clipping area its own orthographic camera that renders only that area's
 * layer. Setups announce themselves through static events hooked up in Awake. Add takes a camera
 * from the pool or creates one, and Remove disables the camera and returns it to the pool for
 * reuse. LateUpdate refreshes each camera's scissor rect every frame, after the regular Update
 * calls.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class DynamicClippingManager : MonoSingleton<DynamicClippingManager>
{
	private Queue<Camera> _camerasPool = new Queue<Camera>();
	/// <summary>
	/// Maps each active setup to the camera it owns; only setups in this map get scissor updates.
	/// </summary>
	private Dictionary<DynamicClippingSetup, Camera> _clippingSetups = new Dictionary<DynamicClippingSetup, Camera>();
	
	// Depth for clipping cameras
	public int CamerasDepth = 11;

	// Offset position for clipping cameras
	public Vector3 CameraPosition = new Vector3(0.5f, -0.5f, 0.0f);

	private float _size = 0;

	private int m_dynamicCameraID = 0;

	void Add(DynamicClippingSetup setup)
	{
		// Re-adding a setup first releases its old camera, so one setup never holds two cameras.
		if (_clippingSetups.ContainsKey(setup))
		{
			Remove(setup);
		}

		Camera cameraCurrent = null;

		if (_camerasPool.Count == 0)
		{
			cameraCurrent = CreateClippingCamera();
		}
		else
		{
			cameraCurrent = _camerasPool.Dequeue();
		}

		// One bit per layer: Layer 8 gives mask 256, so the camera sees that layer alone.
		cameraCurrent.cullingMask = 1 << setup.Layer;
		cameraCurrent.gameObject.layer = (setup.Layer);
		cameraCurrent.depth = CamerasDepth;
		cameraCurrent.enabled = true;

		_clippingSetups.Add(setup, cameraCurrent);
	}

	void Remove(DynamicClippingSetup setup)
	{
		if (!_clippingSetups.ContainsKey(setup))
		{
			return;
		}

		Camera cameraCurrent = _clippingSetups[setup];
		_clippingSetups.Remove(setup);

		if (cameraCurrent == null)
		{
			return;
		}

		cameraCurrent.enabled = false;

		if (!_camerasPool.Contains(cameraCurrent))
		{
			_camerasPool.Enqueue(cameraCurrent);
		}

		_clippingSetups.Remove(setup);
	}
	
	void Awake()
	{
		DynamicClippingSetup.OnEnableClippingSetup += Add;
		DynamicClippingSetup.OnDisableClippingSetup += Remove;
	}
	
	void LateUpdate()
	{
		foreach (KeyValuePair<DynamicClippingSetup, Camera> pair in _clippingSetups)
		{
			Camera cameraCurrent = pair.Value;

			PureCamera_Clipping.SetScissorRect(cameraCurrent, pair.Key);
		}
	}

	public List<Camera> GetActiveCameras()
	{
		var retValue = new List<Camera>();

		foreach (KeyValuePair<DynamicClippingSetup, Camera> pair in _clippingSetups)
		{
			if (!pair.Value.enabled) continue;
			retValue.Add(pair.Value);
		}

		return retValue;
	}

	Camera CreateClippingCamera()
	{
		Camera cameraCurrent = new GameObject("DynamicClippingCamera_" + m_dynamicCameraID.ToString(), typeof(Camera)).GetComponent<Camera>();
		m_dynamicCameraID++;
		
		// Clearing only depth keeps what lower-depth cameras drew and draws the clipped layer on
		// top of it.
		cameraCurrent.clearFlags = CameraClearFlags.Depth;
		
		cameraCurrent.gameObject.transform.parent = gameObject.transform;
		cameraCurrent.gameObject.transform.localPosition = Vector3.zero;
		
		cameraCurrent.orthographic = true;
		
		return cameraCurrent;
	}

	void OnDestroy()
	{
		DynamicClippingSetup.OnEnableClippingSetup -= Add;
		DynamicClippingSetup.OnDisableClippingSetup -= Remove;

		foreach (var pair in _clippingSetups)
		{
			Destroy(pair.Value);
		}
	}
}
