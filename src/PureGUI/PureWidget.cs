using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Base of every GUI element. It lives beside a PureTransform, shows and hides its game object
	/// (with its motion or animation), tints its state children, and turns the input messages that
	/// PureCamera sends by name into the events Actived, Clicked, Released, Hover and Out.
	/// </summary>
	/// <remarks>
	/// Press, release and click are also passed up the hierarchy (to this object and every parent)
	/// as OnChildActived_, OnChildReleased_ and OnChildClicked_PureMessageInternal, and the mouse
	/// wheel as OnMouseWheel_PureMessageInternal, so a PureScrollList hears the rows it holds.
	/// </remarks>
	[Serializable]
	[AddComponentMenu("PureGUI/Widget")]
	[RequireComponent(typeof(PureTransform))]
	public class PureWidget : PureComponent
	{
		public const string DEFAULT_LAYER_NAME = "Default";
		public const string PURE_GUI_LAYER_NAME = "PureGUI";
		/// <summary>
		/// State children are found by these name endings, e.g. "Play_NormalState".
		/// </summary>
		protected const string NORMAL_STATE_SUFFIX = "_NormalState";
		/// <summary>
		/// The unchecked state of a toggle, which must not be taken for the normal state.
		/// </summary>
		protected const string ON_NORMAL_STATE_SUFFIX = "_OnNormalState";

		private const string CHILD_ACTIVED_MESSAGE = "OnChildActived_PureMessageInternal";
		private const string CHILD_RELEASED_MESSAGE = "OnChildReleased_PureMessageInternal";
		private const string CHILD_CLICKED_MESSAGE = "OnChildClicked_PureMessageInternal";
		private const string MOUSE_WHEEL_MESSAGE = "OnMouseWheel_PureMessageInternal";

		/// <summary>
		/// Raised after every click of any widget, after its own Clicked.
		/// </summary>
		public static OnPureWidgetClicked OnWidgetClicked;

		/// <summary>
		/// The widget PureCamera reported as hovered last; it gets Out when another one takes over.
		/// </summary>
		private static PureWidget s_hoverWidget;

		public PureCallback Clicked;
		public PureCallback Actived;
		public PureCallback Released;
		public PureCallback Hover;
		public PureCallback Out;

		#region Variables
		[SerializeField]
		private bool enabledWidget = true;
		[SerializeField]
		private bool isTriggerEnable = false;
		[SerializeField]
		private bool generateClickedMessageEvenIfOutOfWidgetReleased = false;
		[SerializeField]
		private bool useAnimation = false;
		[SerializeField]
		private float triggerOffsetX = 0f;
		[SerializeField]
		private float triggerOffsetY = 0f;
		[SerializeField]
		private float triggerOverflowX = 0f;
		[SerializeField]
		private float triggerOverflowY = 0f;
		[SerializeField]
		private Color color = Color.white;
		[SerializeField]
		private SoundTags soundTag = SoundTags.None;
		/// <summary>
		/// Found among the children by name (TryFillChildStates), not kept in the prefab.
		/// </summary>
		protected PureState normalState;

		private bool blockClickedMessage;
		private bool grayscale;
		private bool hovered;
		/// <summary>
		/// Set while a PureMotionBehaviour slides the widget out: the object is still active but
		/// the widget already counts as hidden.
		/// </summary>
		private bool motionClosing;
		#endregion

		/// <summary>
		/// Shows or hides the widget. Showing activates the game object (through the motion
		/// behaviour when there is one) and plays the widget animation; hiding deactivates it, at
		/// the end of the slide-out when a motion behaviour is attached.
		/// </summary>
		public virtual bool Active
		{
			get
			{
				return gameObject.activeSelf && !motionClosing;
			}
			set
			{
				if (value)
				{
					if (gameObject.activeSelf && !motionClosing)
					{
						return;
					}
					bool wasActive = gameObject.activeSelf;
					motionClosing = false;
					if (MotionBehaviour != null && MotionBehaviour.Motion != null && Application.isPlaying)
					{
						MotionBehaviour._StartMotion(MOTION_TYPE_ENUM.ENABLE);
					}
					else
					{
						gameObject.SetActive(true);
					}
					// An object that was just activated plays its animation from PureAnimation's
					// own OnEnable; one that stayed active (a cut-short slide-out) plays it here.
					if (wasActive && AnimationComponent != null)
					{
						AnimationComponent.Play();
					}
				}
				else
				{
					if (!Active)
					{
						return;
					}
					if (MotionBehaviour != null && MotionBehaviour.Motion != null && Application.isPlaying && gameObject.activeInHierarchy)
					{
						motionClosing = true;
						MotionBehaviour._StartMotion(MOTION_TYPE_ENUM.DISABLE);
					}
					else
					{
						gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// A disabled widget ignores input; switch widgets also show their disabled state.
		/// </summary>
		public bool Enabled
		{
			get
			{
				return enabledWidget;
			}
			set
			{
				if (enabledWidget != value)
				{
					enabledWidget = value;
					OnEnabledChanged();
				}
			}
		}

		/// <summary>
		/// Whether the widget has a trigger area, i.e. can be hit by PureCamera at all. Without it
		/// the input messages are ignored.
		/// </summary>
		public bool IsTriggerEnable
		{
			get { return isTriggerEnable; }
			set { isTriggerEnable = value; }
		}

		/// <summary>
		/// Lets a release outside the widget still count as a click (PureCamera reads it).
		/// </summary>
		public bool GenerateClickedMessageEvenIfOutOfWidgetReleased
		{
			get { return generateClickedMessageEvenIfOutOfWidgetReleased; }
			set { generateClickedMessageEvenIfOutOfWidgetReleased = value; }
		}

		/// <summary>
		/// While set on this widget or on one of its parents, a release raises Released instead of
		/// Clicked (an auto-repeating button after its repeats, a scroll list after a drag).
		/// </summary>
		public bool BlockClickedMessage
		{
			get { return blockClickedMessage; }
			set { blockClickedMessage = value; }
		}

		public bool UseAnimation
		{
			get { return useAnimation; }
			set { useAnimation = value; }
		}

		/// <summary>
		/// The trigger area is the widget's Width x Height moved by TriggerOffset and grown by
		/// TriggerOverflow on each side.
		/// </summary>
		public float TriggerOffsetX
		{
			get { return triggerOffsetX; }
			set { triggerOffsetX = value; }
		}

		public float TriggerOffsetY
		{
			get { return triggerOffsetY; }
			set { triggerOffsetY = value; }
		}

		public float TriggerOverflowX
		{
			get { return triggerOverflowX; }
			set { triggerOverflowX = value; }
		}

		public float TriggerOverflowY
		{
			get { return triggerOverflowY; }
			set { triggerOverflowY = value; }
		}

		/// <summary>
		/// Tint of the widget's state children (shown grey while grayscale is on).
		/// </summary>
		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
				ApplyColorToStates();
			}
		}

		/// <summary>
		/// The state child that shows the widget normally. It is looked up among the children by
		/// its name ending "_NormalState" and made (with an empty sprite) when there is none, so it
		/// is never null.
		/// </summary>
		public PureState NormalState
		{
			get
			{
				if (normalState == null)
				{
					TryFillChildStates();
				}
				if (normalState == null)
				{
					normalState = CreateStateChild(NORMAL_STATE_SUFFIX);
				}
				return normalState;
			}
		}

		public SoundTags SoundTag
		{
			get { return soundTag; }
			set { soundTag = value; }
		}

		public PureAnimation AnimationComponent
		{
			get { return Animation; }
		}

		/// <summary>
		/// Clicks the widget from code (scripted tutorial steps), as a release over it would.
		/// </summary>
		public void SendClickedMessage()
		{
			DoClick();
		}

		public virtual void SetGrayscalesValueForStates(bool in_grayscaleEnable)
		{
			grayscale = in_grayscaleEnable;
			ApplyColorToStates();
		}

		/// <summary>
		/// Called by PureTransform when Width or Height change.
		/// </summary>
		public virtual void OnSelfDimensionChange()
		{
		}

		/// <summary>
		/// Looks through the direct children for state children (and whatever else a subclass
		/// keeps, e.g. the scroller of a scroll list).
		/// </summary>
		public void TryFillChildStates()
		{
			foreach (Transform child in transform)
			{
				TryFillChildStatesImpl(child);
			}
		}

		protected virtual void TryFillChildStatesImpl(Transform in_childTransform)
		{
			string childName = in_childTransform.name;
			if (normalState == null && childName.EndsWith(NORMAL_STATE_SUFFIX) && !childName.EndsWith(ON_NORMAL_STATE_SUFFIX))
			{
				normalState = in_childTransform.GetComponent<PureState>();
			}
		}

		/// <summary>
		/// Makes a child game object named after this widget plus the suffix, on this widget's
		/// layer, carrying an empty sprite and a PureState.
		/// </summary>
		protected PureState CreateStateChild(string in_suffix)
		{
			GameObject stateObject = new GameObject(gameObject.name + in_suffix);
			stateObject.layer = gameObject.layer;
			stateObject.transform.parent = transform;
			stateObject.transform.localPosition = Vector3.zero;
			stateObject.transform.localRotation = Quaternion.identity;
			stateObject.transform.localScale = Vector3.one;
			stateObject.AddComponent<exSprite>();
			PureState state = stateObject.AddComponent<PureState>();
			state.Color = GetStateColor();
			return state;
		}

		/// <summary>
		/// The colour the states are drawn with: Color, or its grey of equal brightness while
		/// grayscale is on.
		/// </summary>
		protected Color GetStateColor()
		{
			if (!grayscale)
			{
				return color;
			}
			float grey = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
			return new Color(grey, grey, grey, color.a);
		}

		/// <summary>
		/// Tints every state child this widget has so far; none is made for it.
		/// </summary>
		protected virtual void ApplyColorToStates()
		{
			if (normalState != null)
			{
				normalState.Color = GetStateColor();
			}
		}

		protected virtual void OnEnabledChanged()
		{
		}

		#region Input
		/// <summary>
		/// Hooks for subclasses, called before the events of the same name are raised.
		/// </summary>
		protected virtual void OnActivedImpl()
		{
		}

		protected virtual void OnReleasedImpl()
		{
		}

		protected virtual void OnClickedImpl()
		{
		}

		private bool IsInputAllowed()
		{
			return isTriggerEnable && enabledWidget && gameObject.activeInHierarchy;
		}

		/// <summary>
		/// True when this widget or one of its parents blocks the click.
		/// </summary>
		private bool IsClickBlocked()
		{
			for (Transform t = transform; t != null; t = t.parent)
			{
				PureWidget w = t.GetComponent<PureWidget>();
				if (w != null && w.blockClickedMessage)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sends a message to this object and then to every parent, nearest first.
		/// </summary>
		private void SendMessageToSelfAndParents(string in_message, object in_value)
		{
			Transform t = transform;
			while (t != null)
			{
				Transform parent = t.parent;
				t.gameObject.SendMessage(in_message, in_value, SendMessageOptions.DontRequireReceiver);
				t = parent;
			}
		}

		private void DoClick()
		{
			if (IsClickBlocked())
			{
				OnReleasedImpl();
				if (Released != null)
				{
					Released(this);
				}
			}
			else
			{
				OnClickedImpl();
				if (Clicked != null)
				{
					Clicked(this);
				}
				if (OnWidgetClicked != null)
				{
					OnWidgetClicked(this);
				}
				SendRootClickMessage();
			}
			SendMessageToSelfAndParents(CHILD_CLICKED_MESSAGE, this);
		}

		/// <summary>
		/// Switch widgets send their ClickedMessage to the root from here, after Clicked.
		/// </summary>
		protected virtual void SendRootClickMessage()
		{
		}

		private void OnActiveGUI_Reciever()
		{
			if (!IsInputAllowed())
			{
				return;
			}
			// The parents hear of the press first, so a scroll list clears its click block
			// before this widget's handlers run.
			SendMessageToSelfAndParents(CHILD_ACTIVED_MESSAGE, this);
			OnActivedImpl();
			if (Actived != null)
			{
				Actived(this);
			}
		}

		private void OnClickedGUI_Reciever()
		{
			if (!IsInputAllowed())
			{
				return;
			}
			DoClick();
		}

		private void OnDeactiveGUI_Reciever()
		{
			if (!IsInputAllowed())
			{
				return;
			}
			OnReleasedImpl();
			if (Released != null)
			{
				Released(this);
			}
			SendMessageToSelfAndParents(CHILD_RELEASED_MESSAGE, this);
		}

		/// <summary>
		/// PureCamera sends this every frame while the pointer is over the widget; Hover is raised
		/// once when the pointer comes in.
		/// </summary>
		private void OnHoverGUI_Reciever()
		{
			if (hovered || !IsInputAllowed())
			{
				return;
			}
			hovered = true;
			s_hoverWidget = this;
			if (Hover != null)
			{
				Hover(this);
			}
		}

		private void OnOutGUI_Reciever()
		{
			if (!hovered)
			{
				return;
			}
			hovered = false;
			if (s_hoverWidget == this)
			{
				s_hoverWidget = null;
			}
			if (Out != null)
			{
				Out(this);
			}
		}

		private void OnMouseWheel_Reciever(float in_offset)
		{
			if (!enabledWidget)
			{
				return;
			}
			SendMessageToSelfAndParents(MOUSE_WHEEL_MESSAGE, in_offset);
		}

		/// <summary>
		/// Called by PureCamera each frame for the hovered widget: a widget that is still marked
		/// hovered but lost the pointer to this one gets its Out now.
		/// </summary>
		public static void UpdateHoverLogicForCamera(PureWidget in_widget)
		{
			if (s_hoverWidget != null && s_hoverWidget != in_widget)
			{
				s_hoverWidget.OnOutGUI_Reciever();
			}
		}
		#endregion

		#region Unity messages
		protected virtual void Awake()
		{
			TryFillChildStates();
		}

		protected virtual void Start()
		{
		}

		protected virtual void OnEnable()
		{
			motionClosing = false;
		}

		/// <summary>
		/// A hidden widget is no longer hovered; PureCamera's Out cannot reach it any more, so the
		/// mark is dropped here without raising Out.
		/// </summary>
		protected virtual void OnDisable()
		{
			motionClosing = false;
			hovered = false;
			if (s_hoverWidget == this)
			{
				s_hoverWidget = null;
			}
		}

		protected virtual void OnDestroy()
		{
			if (s_hoverWidget == this)
			{
				s_hoverWidget = null;
			}
		}

		protected virtual void Reset()
		{
		}
		#endregion
	}
}
