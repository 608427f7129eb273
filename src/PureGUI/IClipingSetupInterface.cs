using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// A clipping area: the rectangle (x right, y down, relative to the transform) and the transform
	/// it hangs on. PureClippingSetup and DynamicClippingSetup implement it for PureCamera_Clipping.
	/// </summary>
	public interface IClipingSetupInterface
	{
		Rect GetAreaRect();

		Transform GetTransform();
	}
}
