/*
 * Points a tutorial arrow at a GUI widget, a world GameObject, a world position or fixed
 * coordinates, optionally with help text. Each Direct overload records which kind of target is
 * tracked, and Update calls the matching overload again every frame so the arrow follows moving
 * targets. On each enable the arrow alpha fades along AlphaCurve once, while its looping animation
 * resumes from the normalized time saved the previous frame. Snapshot layer events pause that fade
 * and reset the alpha, then restore it. The help text is counter-rotated against the arrow and can
 * follow the arrow sprite's scale and height.
 */
using UnityEngine;
using PureGUI;

public class FormCursorMarker : PureForm
{
	public PureWidget	RootWidget;
	public PureWidget	Arrow;

	public AnimationCurve AlphaCurve;

	/// <summary>
	/// At most one of useGameObject, useWidget and directToPos is true after any Direct call; with
	/// none set, Update leaves the marker where it is.
	/// </summary>
	private bool		useGameObject	= false;
	private bool		useWidget		= false;
	private bool		m_alphaAnimationIsEnd = true;

	private PureWidget	targetWidget	= null;
	private GameObject	targetGameObject= null;

	/// <summary>
	/// World-space offset added to GameObject and position targets before projecting to the screen.
	/// </summary>
	private Vector3		_height			= new Vector3(0, 2, 0);

	private CursorMarkerDirection	_direction	= CursorMarkerDirection.North;
	public CursorMarkerDirection Direction { get { return _direction; } }

	public PureFXFLabelWidget TutorialHelpText;
	private exSpriteFontStyle _tutorialHelpTextInitFontStyle;

	private exSprite m_arrowSprite;
	private Color m_spriteStartColor;
	private float m_alphaAnimationLength;
	private float m_currentAlphaAnimationTime;
	/// <summary>
	/// True between the two snapshot events; Update doesn't advance the fade while it is set.
	/// </summary>
	private bool m_hideArrowWhileSnapshotAnimation = false;
	/// <summary>
	/// Normalized animation time saved every frame and reapplied by PlayAnimation, so restarting
	/// the clip continues from the same phase.
	/// </summary>
	private float _animationTime;

	private Animation _arrowAnimation;

	public Callback ArrowClicked;

	bool m_isInit;

	void ArrowClicked_PureMessage()
    {
        if (ArrowClicked != null)
        {
            ArrowClicked();
        }
    }

	private void TryInit()
	{
		RememberInitTransforms();

		if (m_isInit)
		{
			return;
		}

		m_isInit = true;
		if(_arrowAnimation == null)
		{
			_arrowAnimation = GetComponentInChildren<Animation>();
		}
		
		m_arrowSprite = Arrow.NormalState.Sprite;
		// The fade lasts until the last key of AlphaCurve, which must have at least one key; the
		// start colour takes the curve's alpha at time 0.
		m_alphaAnimationLength = AlphaCurve[AlphaCurve.length - 1].time;
		m_spriteStartColor = m_arrowSprite.color;
		m_spriteStartColor.a = AlphaCurve.Evaluate(0) ;
	}

	private Vector3 _targetPos;
	private bool directToPos = false;

	void Awake()
	{
		SubscribeToScreenshotCapture();

		ControlTutorialTextInitFontStyle();

		RememberInitTransforms();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		UnsubscribeFromScreenshotCapture();
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		ResetArrowText();
		RootWidget.Transform.UpdateTransform();
		// TryInit must come before the colour reset below, since it assigns m_arrowSprite on first
		// enable.
		TryInit();
		PlayAnimation();
		m_currentAlphaAnimationTime = 0;
		m_alphaAnimationIsEnd = false;
		m_arrowSprite.color = m_spriteStartColor;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		ResetArrowText();
	}
	
	private void PlayAnimation()
	{
		if (_arrowAnimation != null)
		{
			_arrowAnimation[_arrowAnimation.clip.name].normalizedTime = _animationTime;
	
			_arrowAnimation.Play(_arrowAnimation.clip.name);
		}
	}

	public void Direct(PureWidget widget, CursorMarkerDirection direction)
	{
		// An inactive widget is ignored and the previous target is kept, while null clears all
		// tracking.
		if (widget != null && widget.Active == false)
		{
			return;
		}

		if (widget == null)
		{
			targetGameObject    = null;
			targetWidget        = null;
			useGameObject       = false;
			useWidget           = false;
			return;
		}

		this._direction = direction;

		targetGameObject    = null;
		targetWidget        = widget;
		useGameObject       = false;
		useWidget           = true;
		directToPos         = false;

		// Starts from zero, lets OffsetByWidget set one axis to the widget's edge, then adds the
		// widget's world position, with world y taken at opposite sign as the projecting overloads
		// also flip Y. North, height 100, widget at (50, 20) gives Y = 50 - 20 = 30 and X = 50.
		RootWidget.Transform.X      = RootWidget.Transform.Y = 0; 
		SwitchDirection(direction);
		OffsetByWidget(widget, direction);
		RootWidget.Transform.X += widget.transform.position.x;
		RootWidget.Transform.Y -= widget.transform.position.y;
		RootWidget.Transform.UpdateTransform();

		SetZDepth(widget.transform.position.z);
	}

	public void Direct(float x, float y, float zDepth, CursorMarkerDirection direction)
	{
		this._direction    = direction;
		targetGameObject   = null;
		targetWidget       = null;
		useGameObject      = false;
		useWidget          = false;
		directToPos        = false;
		RootWidget.Transform.X      = RootWidget.Transform.Y = 0; 
		SwitchDirection(direction);
		// Coordinates are used as given and no tracking flag is set, so Update won't move the
		// marker afterwards.
		RootWidget.Transform.X += x;
		RootWidget.Transform.Y += y;
		RootWidget.Transform.UpdateTransform();
		SetZDepth(zDepth);
	}

	public void SetHeight(Vector3 height)
	{
		_height = height;
	}

	public void Direct(GameObject target, CursorMarkerDirection direction)
	{
		if (target == null)
		{
			targetGameObject    = null;
			targetWidget        = null;
			useGameObject       = false;
			useWidget           = false;
			return;
		}

		this._direction = direction;
		
		targetGameObject    = target;
		targetWidget        = null;
		useGameObject       = true;
		useWidget           = false;
		directToPos         = false;
		
		Vector3 screenPos   = MonoSingleton<GameCamera>.instance.viewControl.mainCamera.WorldToScreenPoint(target.transform.position + _height);

		SwitchDirection(direction);
		// Converts Unity's bottom-left pixel origin to a centred space with Y pointing down,
		// scaled by AspectDPI: on 1920x1080 a point at (1060, 440) becomes (100, 100) times
		// AspectDPI.
		RootWidget.Transform.X      = (screenPos.x - PureCamera.Instance.ScreenWidth / 2f) * PureCamera.Instance.AspectDPI;
		RootWidget.Transform.Y      = (PureCamera.Instance.ScreenHeight / 2f - screenPos.y) * PureCamera.Instance.AspectDPI;

	    RootWidget.Transform.UpdateTransform();
	}

	public void Direct(Vector3 targetPos, CursorMarkerDirection direction)
	{
		this._targetPos     = targetPos;
		this.targetGameObject    = null;
		this.targetWidget        = null;
		this.useGameObject       = false;
		this.useWidget           = false;
		this.directToPos         = true;

		this._direction = direction;

		var screenPos   = MonoSingleton<GameCamera>.instance.viewControl.mainCamera.WorldToScreenPoint(_targetPos + _height);

		SwitchDirection(direction);
		RootWidget.Transform.X      = (screenPos.x - PureCamera.Instance.ScreenWidth / 2f) * PureCamera.Instance.AspectDPI;
		RootWidget.Transform.Y      = (PureCamera.Instance.ScreenHeight / 2f - screenPos.y) * PureCamera.Instance.AspectDPI;

	    RootWidget.Transform.UpdateTransform();
	}

	private void OffsetByWidget(PureWidget widget, CursorMarkerDirection direction)
	{
		switch(direction)
		{
			case CursorMarkerDirection.North:
				RootWidget.Transform.Y = widget.Transform.Height / 2f;
				break;
			case CursorMarkerDirection.East:
				RootWidget.Transform.X = -widget.Transform.Width / 2f;
				break;
			case CursorMarkerDirection.South:
				RootWidget.Transform.Y = -widget.Transform.Height / 2f;
				break;
			case CursorMarkerDirection.West:
				RootWidget.Transform.X = widget.Transform.Width / 2f;
				break;
		}
	}

	private void SetZDepth(float z)
	{
		Vector3 position = RootWidget.transform.position;
		// The marker gets the target's z minus 0.1; for a widget at z 5 that is 4.9.
		position.z      = z - 0.1f;
		RootWidget.transform.position = position;
	}

	private void SwitchDirection(CursorMarkerDirection direction)
	{
		Vector3 eulerAngles = Arrow.transform.eulerAngles;
		switch(direction)
		{
			case CursorMarkerDirection.North:
				eulerAngles.z = 180f;
				break;
			case CursorMarkerDirection.East:
				eulerAngles.z = 90f;
				break;
			case CursorMarkerDirection.South:
				eulerAngles.z = 0f;
				break;
			case CursorMarkerDirection.West:
				eulerAngles.z = 270f;
				break;
		}
		Arrow.transform.eulerAngles = eulerAngles;
	}

	void Update()
	{
		if(m_alphaAnimationIsEnd == false && m_hideArrowWhileSnapshotAnimation == false)
		{
			m_currentAlphaAnimationTime += PureTimer.DeltaTime;
			// The fade runs once per enable: time is clamped to the curve length and the flag
			// stops further updates until OnEnable resets it.
			if(m_currentAlphaAnimationTime >= m_alphaAnimationLength)
			{
				m_alphaAnimationIsEnd = true;
				m_currentAlphaAnimationTime = m_alphaAnimationLength;
			}
			SetColorByTime(m_currentAlphaAnimationTime);
		}

		if (_arrowAnimation != null)
		{
			// A stopped clip is restarted from the saved normalized time, so the arrow animation
			// keeps running.
			if ( !_arrowAnimation.isPlaying )
			{
				PlayAnimation();
			}
			
			_animationTime = _arrowAnimation[_arrowAnimation.clip.name].normalizedTime;
		}

		if (useWidget)
		{
			// Re-running Direct each frame re-projects the target, so camera or target movement is
			// followed.
			Direct(targetWidget, _direction);
		}
		else if (useGameObject)
		{
			Direct(targetGameObject, _direction);
		}
		else if (directToPos)
		{
			Direct(_targetPos, _direction);
		}

		ControlTutorialTextAnimation();
	}
	
	bool _subscribedToScreenshotCapture;
	
	private void SubscribeToScreenshotCapture()
	{
		// Subscribes at most once, and only if the snapshot layer exists when Awake runs;
		// otherwise this marker ignores snapshots.
		if(_subscribedToScreenshotCapture == false && PureCamera.IsSnapshotLayerInstantiated)
		{
			_subscribedToScreenshotCapture = true;
			PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback  += OnSnapShotStartAnimationHandler;
			PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback  += OnSnapShotEndAnimationHandler;
		}
	}
	
	private void UnsubscribeFromScreenshotCapture()
	{
		if(PureCamera.IsSnapshotLayerInstantiated)
		{
			PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback  -= OnSnapShotStartAnimationHandler;
			PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback  -= OnSnapShotEndAnimationHandler;
			_subscribedToScreenshotCapture  = false;
		}
	}

	private void OnSnapShotEndAnimationHandler(bool m_isCapture)
	{
		if(m_isCapture == false)
		{
			SetColorByTime(m_currentAlphaAnimationTime);
			m_hideArrowWhileSnapshotAnimation = false;
		}
	}
	
	private void OnSnapShotStartAnimationHandler(bool m_isCapture)
	{
		// Both snapshot handlers act only on a false flag: this one sets the alpha to the curve's
		// value at time 0 and freezes the fade, while the end handler restores the alpha for the
		// current fade time and resumes it.
		if(m_isCapture == false)
		{
			m_hideArrowWhileSnapshotAnimation = true;
			SetColorByTime(0);
		}
	}
	
	private void SetColorByTime(float in_time)
	{
		Color color = m_spriteStartColor;
		color.a = AlphaCurve.Evaluate(in_time);
		m_arrowSprite.color = color;
	}
    #region Arrow text
    /// <summary>
    /// Nullable so each value is captured only the first time, from whichever of Awake, TryInit or
    /// ResetArrowText runs first.
    /// </summary>
    private float? _arrowInitYPos;
    private float? _arrowInitYScale;
	private float? _tutorialTextInitY;
	public float ArrowScaleSpeedSensitivity;
	bool _animateText;

	void RememberInitTransforms()
	{
		if (!_arrowInitYPos.HasValue)
		{
			_arrowInitYPos = Arrow.NormalState.Sprite.transform.localPosition.y;
		}

		if (!_arrowInitYScale.HasValue)
		{
			_arrowInitYScale = Arrow.NormalState.Sprite.transform.localScale.y;
		}
			
		if (!_tutorialTextInitY.HasValue)
		{
			_tutorialTextInitY = TutorialHelpText.Transform.Y;
		}
	}

	public void ShowTutorialHelpText(string message, bool animateText = false, exSpriteFontStyle fontStyle = null)
	{
		_animateText = animateText;

		ControlTutorialTextInitFontStyle();
		TutorialHelpText.TextWithColor = message;
		TutorialHelpText.RefreshTextWithColor();

		// A null or empty message hides the text; a null fontStyle falls back to the style
		// captured on first use.
		TutorialHelpText.Active = string.IsNullOrEmpty(message) == false;
		TutorialHelpText.FontStyle = (fontStyle != null) ? fontStyle : _tutorialHelpTextInitFontStyle;
	}

	public void ResetArrowText()
	{
		RememberInitTransforms();
		_animateText = false;
		ControlTutorialTextInitFontStyle();
		TutorialHelpText.Active = false;
		TutorialHelpText.Text = string.Empty;
		TutorialHelpText.FontStyle = _tutorialHelpTextInitFontStyle;
		TutorialHelpText.Transform.Y = _tutorialTextInitY.Value;
		TutorialHelpText.transform.localRotation = Quaternion.identity;
	}

	private void ControlTutorialTextAnimation()
	{
		// Runs even when there is no text: the text's local rotation is the negative of the
		// arrow's z angle, e.g. -180 for North.
		TutorialHelpText.transform.localRotation = Quaternion.Euler(0, 0, -Arrow.transform.eulerAngles.z);

        if (!_animateText || string.IsNullOrEmpty(TutorialHelpText.Text))
        {
            return;
        }

        // With sensitivity 1, unchanged scale and initial sprite Y 2, a current sprite Y 2.5 gives
        // scaleOffset 1 and minY 2 - 2.5 = -0.5, placing the text 0.5 below its initial Y.
        float scaleOffset   	= ArrowScaleSpeedSensitivity * Arrow.NormalState.Sprite.transform.localScale.y / _arrowInitYScale.Value;
        float minY          	= _arrowInitYPos.Value - scaleOffset * Arrow.NormalState.Sprite.transform.localPosition.y;

		TutorialHelpText.Transform.Y = _tutorialTextInitY.Value + minY;
		TutorialHelpText.Transform.UpdateTransform();
    }

	private void ControlTutorialTextInitFontStyle()
	{
		if (_tutorialHelpTextInitFontStyle == null)
		{
			_tutorialHelpTextInitFontStyle = TutorialHelpText.FontStyle;
		}
	}
    #endregion
}
