/*
 * Sets a widget's transform height and raises OnHeightChanged only when the height actually
 * changed.
 */
using UnityEngine;

[System.Serializable]
public class ChatHeightControllableWidget : MonoBehaviour
{
	public Callback OnHeightChanged;
	public PureGUI.PureWidget Widget;

	public void SetHeight(float height)
	{
		if (Widget == null) return;
		var oldH = Widget.Transform.Height;
		Widget.Transform.Height = height;
		Widget.Transform.UpdateTransform();

		if (oldH != height && OnHeightChanged != null)
			OnHeightChanged();
	}
}
