/*
 * Per-model settings that PureRenderer3DSetup reads from the rendered object: distance, offsets,
 * extra rotation, and Override, which skips its posing.
 */
using UnityEngine;

namespace PureGUI
{
	[System.Serializable]
	[AddComponentMenu("PureGUI/PureRendererConfig")]
	
	public class PureRendererConfig : PureComponent 
	{
		public float Distance = 6; 
		public float OffsetY = 0;
		public float OffsetZ = 0;	 
		public bool Override = false;
		public bool NeedRotate180 = false;   
		public Vector3 rotation = Vector3.zero;

		public float IconSize = 10f;
	}
}
