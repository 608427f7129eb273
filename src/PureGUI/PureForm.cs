using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Base of the game's forms. GUIBehaviour makes a form from its prefab, calls
	/// UpdateOnInitialize once and then shows and hides it through Widget.Active; the buttons of
	/// the form call its "*_PureMessage" methods through their ClickedMessage.
	/// </summary>
	[Serializable]
	[AddComponentMenu("PureGUI/Form")]
	public class PureForm : PureWidget
	{
		/// <summary>
		/// Raised whenever any form is shown or hidden.
		/// </summary>
		public static PureFormCallback OnFormOpened;
		public static PureFormCallback OnFormClosed;

		/// <summary>
		/// Raised when this form's game object is destroyed, with the form as sender.
		/// </summary>
		public PureCallback FormDestroyed;

		/// <summary>
		/// Refreshes the form's widgets from its fields; the form's callers call it after setting
		/// them.
		/// </summary>
		public virtual void UpdateWidgets()
		{
		}

		/// <summary>
		/// Hides the form.
		/// </summary>
		public void Close()
		{
			Active = false;
		}

		/// <summary>
		/// Called once after the form is made: takes its state children and applies the [Filter]
		/// attributes of its label fields.
		/// </summary>
		public void UpdateOnInitialize()
		{
			TryFillChildStates();
			Filter.InitializeFilter(GetType(), this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			if (OnFormOpened != null)
			{
				OnFormOpened(this);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (OnFormClosed != null)
			{
				OnFormClosed(this);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (FormDestroyed != null)
			{
				FormDestroyed(this);
			}
		}
	}
}
