using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Serialized settings of a PureMotionBehaviour: the slide curves and whether the panel shows
	/// over a captured screenshot.
	/// </summary>
	[Serializable]
	public class PureMotion
	{
		/// <summary>
		/// One slide: X and Y curves of the widget position over time, each started Delayed
		/// seconds after the previous widget's.
		/// </summary>
		[Serializable]
		public class Motion
		{
			public bool Use = false;
			public float Delayed = 0f;
			public AnimationCurve X = new AnimationCurve();
			public AnimationCurve Y = new AnimationCurve();
		}

		public Motion Position = new Motion();
		public bool TakeScreenshoot = false;
	}
}
