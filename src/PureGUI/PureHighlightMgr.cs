using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Hover highlight of the desktop build: PureCamera tells it the hovered widget every frame and,
	/// while HighlightEnable is set, has it move the highlight to that widget. The highlight itself
	/// is drawing only, so here it just follows the widget.
	/// </summary>
	public class PureHighlightMgr
	{
		private PureWidget currentWidget;
		private PureWidget highlightedWidget;

		public bool HighlightEnable { get; set; }

		public void SetCurrentHoverWidget(PureWidget in_widget)
		{
			currentWidget = in_widget;
		}

		/// <summary>
		/// The highlight goes to the hovered widget when it takes input, and nowhere otherwise.
		/// </summary>
		public void UpdateVisual()
		{
			highlightedWidget = (currentWidget != null && currentWidget.Enabled && currentWidget.IsTriggerEnable) ? currentWidget : null;
		}
	}
}
