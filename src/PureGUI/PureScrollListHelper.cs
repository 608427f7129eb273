using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Scrolling steps of the chat lists (squad chat, inbox), whose newest message is inserted as
	/// their first element; also called as extensions (list.ScrollLiftDownOneElement()). Also finds
	/// the row a clicked widget belongs to.
	/// </summary>
	public static class PureScrollListHelper
	{
		/// <summary>
		/// Puts the list back at its beginning at once, lifts the shown elements down by the one
		/// inserted above them, then scrolls smoothly to the new first element so it slides in.
		/// </summary>
		public static void ScrollInstantlyToBeginAndLiftDownOneElement(this PureScrollList in_list)
		{
			if (in_list == null)
			{
				return;
			}
			in_list.ResetScrollPosAndBaseItem();
			ScrollLiftDownOneElement(in_list);
			in_list.ScrollTo(0, true);
		}

		/// <summary>
		/// Keeps the reader on the same messages after one was inserted at the front: the shown
		/// elements now stand one index further down.
		/// </summary>
		public static void ScrollLiftDownOneElement(this PureScrollList in_list)
		{
			if (in_list == null)
			{
				return;
			}
			in_list.ForceIndexOffsetForVisibleElements(1);
		}

		/// <summary>
		/// The scroll row that the clicked widget (a "*_PureMessage" sender) belongs to, or null.
		/// </summary>
		public static PureScrollItem FindScrollItem(object sender)
		{
			var widget = sender as PureWidget;
			if (widget == null)
			{
				return null;
			}
			PureTransform t = widget.Transform;
			while (t != null && !(t.Widget is PureScrollItem))
			{
				t = t.Parent;
			}
			return t == null ? null : t.Widget as PureScrollItem;
		}
	}
}
