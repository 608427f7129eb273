using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// This is a child class of PureWidget which implements a clickable element.
	/// </summary>
	[Serializable]
	[AddComponentMenu("PureGUI/Button")]
	public class PureButton : PureSwitchWidget
	{
		#region Variables
		/// <summary>
		/// Returns the sender's name.<br/>
		/// </summary>
		/// <remarks>
		/// <b>WidgetName</b> is the PureGUI sender's name on PureGUI messages.<br/>
		/// </remarks>
		/// <value>
		/// <b>WidgetName</b> is a <b>string</b> type value.<br/>
		/// </value>
		public static string WidgetName = "Button";
		#endregion

		/// <summary>
		/// Editor reset: a manual size and an enabled trigger make the button clickable from the
		/// start.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			Transform.SizeMode = TransformSizeMode.Manual;
			IsTriggerEnable = true;
			InitContent();
		}

		protected override void InitContentImpl()
		{
			base.InitContentImpl();
			// Only the plain button sets up its disabled-state content here.
			SetupState(ref disabledState, "_DisabledState");
			SoundTag = SoundTags.Button;
		}
	}
}
