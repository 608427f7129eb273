using System;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Camera layer that draws the 3D models of the PureRenderer3DSetup widgets inside the GUI. Like
	/// PureCamera_Clipping it cuts its view to the area of the newest enabled setup, and it keeps
	/// the defaults the setups place and turn their models with.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	[Serializable]
	public class PureCamera_Renderer3D : MonoSingleton<PureCamera_Renderer3D>
	{
		/// <summary>
		/// Lets a PureRenderer3DSetup area go through PureCamera_Clipping.SetScissorRect.
		/// </summary>
		private class SetupArea : IClipingSetupInterface
		{
			private readonly PureRenderer3DSetup setup;

			public SetupArea(PureRenderer3DSetup in_setup)
			{
				setup = in_setup;
			}

			public Rect GetAreaRect()
			{
				return setup.Area;
			}

			public Transform GetTransform()
			{
				return setup.transform;
			}
		}

		[SerializeField]
		private float defaultDistance = 6f;
		[SerializeField]
		private float objectViewAngle = 0f;
		[SerializeField]
		private float objectRotationSpeed = 0f;

		private List<PureRenderer3DSetup> clippings = new List<PureRenderer3DSetup>();

		/// <summary>
		/// Captured once in Awake or on first read, as PureCamera_OverClip does.
		/// </summary>
		float? _initialCameraDepth = null;

		/// <summary>
		/// Distance of a model from the camera when its own PureRendererConfig gives none.
		/// </summary>
		public float DefaultDistance
		{
			get { return defaultDistance; }
		}

		/// <summary>
		/// Tilt, in degrees, that the models are seen under.
		/// </summary>
		public float ObjectViewAngle
		{
			get { return objectViewAngle; }
			set { objectViewAngle = value; }
		}

		/// <summary>
		/// Degrees per second the models turn by themselves.
		/// </summary>
		public float ObjectRotationSpeed
		{
			get { return objectRotationSpeed; }
			set { objectRotationSpeed = value; }
		}

		public float InitialCameraDepth
		{
			get
			{
				RememberInitialCamearDepth();
				return _initialCameraDepth.Value;
			}
		}

		void RememberInitialCamearDepth()
		{
			if (!_initialCameraDepth.HasValue)
			{
				_initialCameraDepth = gameObject.GetComponent<Camera>().depth;
			}
		}

		void Awake()
		{
			RememberInitialCamearDepth();
		}

		private void Start()
		{
			camera.enabled = clippings.Count > 0;
		}

		private void LateUpdate()
		{
			// The newest setup is the one cut to, so setups stack as clippings do.
			if (clippings.Count > 0)
			{
				PureCamera_Clipping.SetScissorRect(camera, new SetupArea(clippings[clippings.Count - 1]));
			}
		}

		public void EnableClipping(PureRenderer3DSetup setup)
		{
			camera.enabled = true;
			clippings.Remove(setup);
			clippings.Add(setup);
		}

		/// <summary>
		/// Setups call this only when the last of them goes, so every setup no longer enabled is
		/// dropped here as well; with none left the camera stops drawing.
		/// </summary>
		public void DisableClipping(PureRenderer3DSetup setup)
		{
			clippings.Remove(setup);
			clippings.RemoveAll(s => s == null || !s.enabled || !s.gameObject.activeInHierarchy);
			if (clippings.Count > 0)
			{
				PureCamera_Clipping.SetScissorRect(camera, new SetupArea(clippings[clippings.Count - 1]));
			}
			else
			{
				camera.enabled = false;
			}
		}
	}
}
