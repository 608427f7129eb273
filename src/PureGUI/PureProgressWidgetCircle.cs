using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Round progress indicator: the value fills a ring clockwise from the top. The ring is drawing
	/// only, so the value logic is all in the base.
	/// </summary>
	[Serializable]
	[AddComponentMenu("PureGUI/ProgressCircle")]
	public class PureProgressWidgetCircle : PureProgressWidgetBase
	{
	}
}
