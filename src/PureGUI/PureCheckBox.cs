using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// This is a child class of PureWidget which implements a checkbox element.
	/// </summary>
	/// <remarks>
	/// 	<para>
	/// 		<b>PureCheckBox</b> widget needs two widget states, one for the
	/// 		unchecked state and other for the checked one.<br/>
	/// 		Content names for such states are defined as string constants:<para/>
	/// 		<b>CLIENTNAME_OnNormalState</b> for the unchecked state and<para/>
	/// 		<b>CLIENTNAME_OnActiveState</b> for the checked one.<br/>
	/// 		All content for this widget and it's states can be configured from the
	/// 		Content Manager on the Unity3 editor.<br/>
	/// 	</para>
	/// 	<para>
	/// 		<b>PureCheckBox</b> emits a click event, n change it's primary state.<br/>
	/// 		Initial state can be defined before the game starts from the Unity3 editor.<br/>
	/// 	</para>
	/// </remarks>
	[Serializable]
	[AddComponentMenu("PureGUI/CheckBox")]
	public class PureCheckBox : PureSwitchWidget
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
		public static string WidgetName = "CheckBox";
		#endregion

		protected override void Start()
		{
			base.Start();
			// The handler is added in Start, not OnEnable, so toggling the object on and off does
			// not add it again.
			Clicked += OnClicked;
		}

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
			SetupState(ref onNormalState, "_OnNormalState");
			SetupState(ref onActiveState, "_OnActiveState");
			SoundTag = SoundTags.CheckBox;
		}

		/// <summary>
		/// Turns on toggling in the base widget, which keeps isToggled that IsChecked reads.
		/// </summary>
		protected override bool IsWidgetSupportTogle()
		{
			return true;
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is checked.
		/// </summary>
		/// <value><c>true</c> if this instance is checked; otherwise, <c>false</c>.</value>
		public bool IsChecked
		{
			get
			{
				return isToggled;
			}
			set
			{
				if (isToggled != value)
				{
					isToggled = value;
					// Content is rebuilt only on a real change, so the normal or active state
					// visual follows the value.
					InitContent();
				}
			}
		}

		void OnClicked(object obj)
		{
			PureTransform root = PureTransformHelper.GetRoot(Transform);
			if (root != null)
			{
				// If the transform has no root, no message is sent.
				root.gameObject.SendMessage(ClickedMessage, this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}
}
