using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// This is a child class of PureWidget which implements an auto clickable element.<br/>
	/// Auto click event are generated endless until button is released.<br/>
	/// </summary>
	/// <remarks>
	/// By default auto click event are generated after 1 second of button hold.<br/>
	/// Everything about the delay and repeat frequencies can be customized in the Unity3 editor.
	/// </remarks>
	[Serializable]
	[AddComponentMenu("PureGUI/AutoButton")]
	public class PureAutoButton : PureSwitchWidget
	{
        /// <summary>
        /// Called on every automatic repeat, after the string message and before the static
        /// OnAutoClick.
        /// </summary>
        public PureCallback AutoClick;
        public static OnPureWidgetClicked OnAutoClick;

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
		public static string WidgetName = "AutoButton";

		/// <summary>
		/// Click event sent every time the assigned seconds occur.
		/// </summary>
		/// <value>
		/// <b>float</b> type value.<br/>
		/// Set the start delay in seconds.
		/// </value>
		public float AutoClickDelay = 1f;
		/// <summary>
		/// Repeat event sent every time the assigned seconds occur.
		/// </summary>
		/// <value>
		/// <b>float</b> type value.<br/>
		/// Set the repeat delay in seconds.
		/// </value>
		public float AutoClickRepeat = 0.3f;

		/// <summary>
		/// Prevents the auto repeating clicked event when mouse cursor leave the button.
		/// </summary>
		/// <value>
		/// <b>bool</b> type value.<br/>
		/// <b>false</b> allow the repeat event.<br/>
		/// <b>true</b> prevents the repeat event.
		/// </value>
		public bool DisableOnOut = true;

		[SerializeField]
		public string AutoClickedMessage;
		#endregion

		protected override void OnEnable()
		{
			base.OnEnable();
			Actived += OnActived;
            if(DisableOnOut)
            {
                Out += OnOut;
            }
			// A press that was under way before disabling is not carried over into the new enable.
			isActived = false;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// The coroutine is started by name so that it can be stopped by name here and in
			// OnOut.
			StopCoroutine("AutoClickRoutine");
			Actived -= OnActived;
            if(DisableOnOut)
            {
                Out -= OnOut;
            }
		}

		private void OnActived(object sender)
		{
			// The normal Clicked message stays allowed until the hold delay has passed.
			BlockClickedMessage = false;
			StartCoroutine("AutoClickRoutine");
		}

		private void OnOut(object sender)
		{
			StopCoroutine("AutoClickRoutine");
		}

		private IEnumerator AutoClickRoutine()
		{
			// The first auto click comes AutoClickDelay seconds after the press; then one follows
			// every AutoClickRepeat seconds, so with 1 and 0.3 the clicks fall at 1.0, 1.3, 1.6
			// seconds.
			if (enabled)
			{
				yield return StartCoroutine(PureTimer.Wait(AutoClickDelay));
			}
			// Once repeats begin, releasing the button does not also send a plain Clicked message.
			BlockClickedMessage = true;

			while (isActived && isEnabled && gameObject.activeInHierarchy)
			{
				if(!string.IsNullOrEmpty(AutoClickedMessage))
				{
					// The message goes to the root object under the name AutoClickedMessage plus
					// "_PureMessage"; an empty name sends nothing.
					PureTransformHelper.GetRoot(Transform).gameObject.SendMessage(AutoClickedMessage + "_" + "PureMessage", this, SendMessageOptions.DontRequireReceiver);
				}

                if(AutoClick != null)
                {
                    AutoClick( this); 
                }
                if(OnAutoClick != null)
                {
                    OnAutoClick(this);
                }
				// Without the wait, a disabled component would fire a click on every loop pass
				// within a single frame.
				if (enabled && gameObject.activeInHierarchy)
				{
					yield return StartCoroutine(PureTimer.Wait(AutoClickRepeat));
				}
			}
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
			SoundTag = SoundTags.AutoButton;
		}
	}
}
