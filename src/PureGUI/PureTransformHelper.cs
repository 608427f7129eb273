using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Helpers over the PureTransform tree.
	/// </summary>
	public static class PureTransformHelper
	{
		/// <summary>
		/// The topmost PureTransform above (or at) the given one; it receives the widgets' click
		/// messages. Null gives null.
		/// </summary>
		public static PureTransform GetRoot(PureTransform in_transform)
		{
			if (in_transform == null)
			{
				return null;
			}
			PureTransform root = in_transform;
			PureTransform parent = root.Parent;
			while (parent != null)
			{
				root = parent;
				parent = root.Parent;
			}
			return root;
		}

		/// <summary>
		/// The first widget below the root (hidden ones included, the root itself too) whose game
		/// object has the given name, or null.
		/// </summary>
		public static PureWidget FindWidgetByName(PureTransform in_root, string in_name)
		{
			if (in_root == null)
			{
				return null;
			}
			foreach (PureWidget widget in in_root.GetComponentsInChildren<PureWidget>(true))
			{
				if (widget.name == in_name)
				{
					return widget;
				}
			}
			return null;
		}

		/// <summary>
		/// Names from the root down to the given transform, joined by "/" (for log messages).
		/// </summary>
		public static string GetHierarchyPathToRoot(PureTransform in_transform)
		{
			List<string> names = new List<string>();
			for (PureTransform t = in_transform; t != null; t = t.Parent)
			{
				names.Add(t.name);
			}
			names.Reverse();
			return string.Join("/", names.ToArray());
		}

		/// <summary>
		/// Writes every PureTransform to its Unity Transform again, e.g. after the screen size
		/// changed and the aligned roots must move.
		/// </summary>
		public static void UpdateAll()
		{
			foreach (PureTransform t in new List<PureTransform>(PureTransform.All))
			{
				if (t != null)
				{
					t.UpdateTransform();
				}
			}
		}
	}
}
