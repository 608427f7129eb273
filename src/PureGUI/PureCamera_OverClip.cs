/*
 * Remembers the camera's depth the first time it is needed, either in Awake or on the first read
 * of InitialCameraDepth. Later depth changes don't alter the stored value.
 */
using System;

using UnityEngine;

namespace PureGUI
{
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	[Serializable]
	public class PureCamera_OverClip : MonoSingleton<PureCamera_OverClip>
	{	
		float? _initialCameraDepth = null;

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
			if(!_initialCameraDepth.HasValue)
			{
				_initialCameraDepth = gameObject.GetComponent<Camera>().depth;
			}
		}
		
		void Awake()
		{
			RememberInitialCamearDepth();
		}
	}
}
