using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Clickable widget with the logic states Normal, Active (pressed, or checked for a toggle) and
	/// Disable, each shown by a state child found by its name ending (CLIENTNAME_NormalState,
	/// CLIENTNAME_ActiveState, CLIENTNAME_DisabledState, and for toggles CLIENTNAME_OnNormalState
	/// and CLIENTNAME_OnActiveState). A state without a child of its own is shown by the normal
	/// state.
	/// </summary>
	/// <remarks>
	/// On a click the widget sends ClickedMessage to the root game object by SendMessage, which
	/// calls the form's method of that name (e.g. "CloseClicked_PureMessage(object sender)").
	/// Toggle widgets send it themselves once their checked state has changed.
	/// </remarks>
	[Serializable]
	public class PureSwitchWidget : PureWidget
	{
		private const string MESSAGE_SUFFIX = "_PureMessage";
		private const string ACTIVE_STATE_SUFFIX = "_ActiveState";
		private const string DISABLED_STATE_SUFFIX = "_DisabledState";
		private const string ON_ACTIVE_STATE_SUFFIX = "_OnActiveState";

		public OnPureWidgetStateChange PureWidgetStateChange;

		#region Variables
		/// <summary>
		/// Name of the root's handler without the "_PureMessage" ending, as set in the prefab.
		/// </summary>
		[SerializeField]
		private string clickedMessage = string.Empty;

		/// <summary>
		/// The state children, found by their name endings (TryFillChildStates) or made by
		/// SetupState.
		/// </summary>
		protected PureState activeState;
		protected PureState disabledState;
		protected PureState onNormalState;
		protected PureState onActiveState;

		/// <summary>
		/// True while the widget is pressed.
		/// </summary>
		protected bool isActived;
		/// <summary>
		/// The checked state of a toggle widget.
		/// </summary>
		[SerializeField]
		protected bool isToggled;

		private WIDGET_VISUAL_STATE_ENUM logicState = WIDGET_VISUAL_STATE_ENUM.Normal;
		#endregion

		/// <summary>
		/// The handler name sent to the root on a click, with its "_PureMessage" ending; empty when
		/// no message is set. It can be set with or without the ending.
		/// </summary>
		public string ClickedMessage
		{
			get
			{
				return string.IsNullOrEmpty(clickedMessage) ? string.Empty : clickedMessage + MESSAGE_SUFFIX;
			}
			set
			{
				if (value != null && value.EndsWith(MESSAGE_SUFFIX))
				{
					value = value.Substring(0, value.Length - MESSAGE_SUFFIX.Length);
				}
				clickedMessage = value;
			}
		}

		protected bool isEnabled
		{
			get { return Enabled; }
		}

		/// <summary>
		/// The pressed-state child; made (with an empty sprite) when missing.
		/// </summary>
		public PureState ActiveState
		{
			get
			{
				if (activeState == null)
				{
					SetupState(ref activeState, ACTIVE_STATE_SUFFIX);
					UpdateVisualState();
				}
				return activeState;
			}
		}

		/// <summary>
		/// The disabled-state child; made (with an empty sprite) when missing.
		/// </summary>
		public PureState DisabledState
		{
			get
			{
				if (disabledState == null)
				{
					SetupState(ref disabledState, DISABLED_STATE_SUFFIX);
					UpdateVisualState();
				}
				return disabledState;
			}
		}

		/// <summary>
		/// Forces the logic state (e.g. a recycled list row back to Normal) and shows it.
		/// </summary>
		public void SetWidgetLogicState(WIDGET_VISUAL_STATE_ENUM in_state)
		{
			if (in_state != WIDGET_VISUAL_STATE_ENUM.Active)
			{
				isActived = false;
			}
			ChangeLogicState(in_state);
		}

		/// <summary>
		/// Sets up the state children (InitContentImpl) and shows the current state.
		/// </summary>
		public void InitContent()
		{
			InitContentImpl();
			UpdateLogicState();
		}

		protected virtual void InitContentImpl()
		{
			SetupState(ref normalState, NORMAL_STATE_SUFFIX);
			if (IsWidgetSupportTogle())
			{
				return;
			}
			SetupState(ref activeState, ACTIVE_STATE_SUFFIX);
		}

		/// <summary>
		/// Finds the child whose name ends with the suffix and takes its PureState, or makes one
		/// named after this widget plus the suffix.
		/// </summary>
		protected void SetupState(ref PureState in_state, string in_suffix)
		{
			if (in_state != null)
			{
				return;
			}
			in_state = FindStateChild(in_suffix);
			if (in_state == null)
			{
				in_state = CreateStateChild(in_suffix);
			}
		}

		protected virtual bool IsWidgetSupportTogle()
		{
			return false;
		}

		private PureState FindStateChild(string in_suffix)
		{
			// "_OnNormalState" and "_OnActiveState" also end with "_NormalState" and "_ActiveState",
			// so a toggle's children are not taken for the plain states.
			string toggleSuffix = "_On" + in_suffix.Substring(1);
			foreach (Transform child in transform)
			{
				if (child.name.EndsWith(in_suffix) && !child.name.EndsWith(toggleSuffix))
				{
					PureState state = child.GetComponent<PureState>();
					if (state != null)
					{
						return state;
					}
				}
			}
			return null;
		}

		protected override void TryFillChildStatesImpl(Transform in_childTransform)
		{
			base.TryFillChildStatesImpl(in_childTransform);
			string childName = in_childTransform.name;
			// "_OnActiveState" also ends with "_ActiveState", so the toggle names are tried first.
			if (childName.EndsWith(ON_ACTIVE_STATE_SUFFIX))
			{
				if (onActiveState == null)
				{
					onActiveState = in_childTransform.GetComponent<PureState>();
				}
			}
			else if (childName.EndsWith(ON_NORMAL_STATE_SUFFIX))
			{
				if (onNormalState == null)
				{
					onNormalState = in_childTransform.GetComponent<PureState>();
				}
			}
			else if (childName.EndsWith(ACTIVE_STATE_SUFFIX))
			{
				if (activeState == null)
				{
					activeState = in_childTransform.GetComponent<PureState>();
				}
			}
			else if (childName.EndsWith(DISABLED_STATE_SUFFIX))
			{
				if (disabledState == null)
				{
					disabledState = in_childTransform.GetComponent<PureState>();
				}
			}
		}

		#region State machine
		/// <summary>
		/// Works out the logic state from the flags: disabled wins, then pressed or checked.
		/// </summary>
		private void UpdateLogicState()
		{
			WIDGET_VISUAL_STATE_ENUM state = WIDGET_VISUAL_STATE_ENUM.Normal;
			if (!Enabled)
			{
				state = WIDGET_VISUAL_STATE_ENUM.Disable;
			}
			else if (isActived || (IsWidgetSupportTogle() && isToggled))
			{
				state = WIDGET_VISUAL_STATE_ENUM.Active;
			}
			ChangeLogicState(state);
		}

		private void ChangeLogicState(WIDGET_VISUAL_STATE_ENUM in_state)
		{
			WIDGET_VISUAL_STATE_ENUM from = logicState;
			logicState = in_state;
			UpdateVisualState();
			if (from != in_state && PureWidgetStateChange != null)
			{
				PureWidgetStateChange(this, from, in_state);
			}
		}

		/// <summary>
		/// Shows the child of the current state and hides the others. A toggle shows its checked or
		/// unchecked child beside that.
		/// </summary>
		private void UpdateVisualState()
		{
			if (normalState == null)
			{
				TryFillChildStates();
			}
			PureState shown = normalState;
			if (logicState == WIDGET_VISUAL_STATE_ENUM.Active && activeState != null && !IsWidgetSupportTogle())
			{
				shown = activeState;
			}
			else if (logicState == WIDGET_VISUAL_STATE_ENUM.Disable && disabledState != null)
			{
				shown = disabledState;
			}
			SetStateVisible(normalState, shown == normalState);
			SetStateVisible(activeState, shown == activeState);
			SetStateVisible(disabledState, shown == disabledState);
			if (IsWidgetSupportTogle())
			{
				SetStateVisible(onActiveState, isToggled);
				SetStateVisible(onNormalState, !isToggled);
			}
		}

		private static void SetStateVisible(PureState in_state, bool in_visible)
		{
			if (in_state != null && in_state.gameObject.activeSelf != in_visible)
			{
				in_state.gameObject.SetActive(in_visible);
			}
		}

		protected override void ApplyColorToStates()
		{
			base.ApplyColorToStates();
			Color stateColor = GetStateColor();
			foreach (PureState state in new PureState[] { activeState, disabledState, onNormalState, onActiveState })
			{
				if (state != null)
				{
					state.Color = stateColor;
				}
			}
		}

		protected override void OnEnabledChanged()
		{
			if (!Enabled)
			{
				isActived = false;
			}
			UpdateLogicState();
		}

		protected override void OnActivedImpl()
		{
			isActived = true;
			UpdateLogicState();
		}

		protected override void OnReleasedImpl()
		{
			isActived = false;
			UpdateLogicState();
		}

		protected override void OnClickedImpl()
		{
			isActived = false;
			if (IsWidgetSupportTogle())
			{
				isToggled = !isToggled;
			}
			UpdateLogicState();
		}

		/// <summary>
		/// Sends ClickedMessage to the root game object; toggles send it from their own Clicked
		/// handler instead, after the checked state changed.
		/// </summary>
		protected override void SendRootClickMessage()
		{
			if (IsWidgetSupportTogle() || string.IsNullOrEmpty(clickedMessage))
			{
				return;
			}
			PureTransform root = PureTransformHelper.GetRoot(Transform);
			if (root != null)
			{
				root.gameObject.SendMessage(ClickedMessage, this, SendMessageOptions.DontRequireReceiver);
			}
		}
		#endregion

		protected override void Awake()
		{
			base.Awake();
			UpdateLogicState();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			isActived = false;
			UpdateLogicState();
		}
	}
}
