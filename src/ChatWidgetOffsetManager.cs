/*
 * Positions a widget relative to another widget's size or position and announces each placement
 * through OffsetsHaveJustBeenControlled. InitData runs from Awake or through InitDataHelper. It
 * caches the widget to move and subscribes to one source chosen by ControlType: height changes of
 * Target's ChatHeightControllableWidget, or the placement event raised by the manager on
 * TargetOffsetChangableType. Each placement raises that same event, so managers can be chained and
 * moving one widget repositions the next. SetupPosition runs a placement on demand with the same
 * ControlType choice, and GetHeight supplies the height both placement methods use.
 */
using PureGUI;
using UnityEngine;


[System.Serializable]
public class ChatWidgetOffsetManager : PureWidget
{
    //=========================
    //Vars
    //=========================

    public Callback OffsetsHaveJustBeenControlled;

    /// <summary>
    /// Sets vertical and horizontal alighmnets
    /// </summary>
    public TextAnchor WidgetAnchor;
    /// <summary>
    /// Offsets are in the same units as Transform positions. Which of them apply depends on
    /// WidgetAnchor and on the placement method, as traced at each case below.
    /// </summary>
    public int TopOffset;
    public int RightOffset;
    public int BottomOffset;
    public int LeftOffset;

    /// <summary>
    /// Decides which source InitData subscribes to and which placement SetupPosition runs; any
    /// other value leaves the widget unmoved.
    /// </summary>
    public OffsetControlType ControlType;

    /// <summary>
    /// The PureWidget found on this GameObject, cached by InitData. Both placement methods return
    /// early while it is null.
    /// </summary>
    private PureWidget _widget;

    public PureWidget Target;           //Type1: target widget where we want to control offset
    /// <summary>
    /// Kept so InitData can detach from the previous target before attaching to a new one.
    /// </summary>
    private ChatHeightControllableWidget _targetHeightControllableWidget;

    public PureWidget TargetOffsetChangableType;      //Type2: target widget which can send us event about offset of it's height
    /// <summary>
    /// Kept for the same detach-before-attach step, for the chained-manager source.
    /// </summary>
    private ChatWidgetOffsetManager _targetOffsetChangableManager;



    protected override void Awake()
    {
        base.Awake();

        // Subscriptions are made here once. After changing Target, TargetOffsetChangableType or
        // ControlType at runtime, call InitData again so the subscriptions follow the change.
        InitData();
    }


    /// <summary>
    /// Re-runs InitData for the manager on the given widget's GameObject, and does nothing if there
    /// is none. A null in_widget throws when its gameObject is read.
    /// </summary>
    public static void InitDataHelper(PureWidget in_widget)
    {
        ChatWidgetOffsetManager tChatWidgetOffsetManager = in_widget.gameObject.GetComponent<ChatWidgetOffsetManager>();

        if (tChatWidgetOffsetManager != null)
        {
            tChatWidgetOffsetManager.InitData();
        }
    }



    public void InitData()
    {
        // Only the first call looks the widget up; later calls keep the cached reference.
        if (_widget == null)
        {
            _widget = this.gameObject.GetComponent<PureWidget>();
        }

        //Type1: target widget where we want to control offset
        //When target's height changes we should be informed
        if (_targetHeightControllableWidget != null)
        {
            _targetHeightControllableWidget.OnHeightChanged -= SetupPositionWhenTargetHeightChanged;
            _targetHeightControllableWidget = null;
        }

        // Subscribes only when ControlType asks for height tracking and Target carries a
        // ChatHeightControllableWidget. Otherwise the field stays null and no height event moves
        // this widget.
        if (Target != null && ControlType == OffsetControlType.TargetHeightChanged)
        {
            _targetHeightControllableWidget = Target.GetComponent<ChatHeightControllableWidget>();

            if (_targetHeightControllableWidget != null)
            {
                _targetHeightControllableWidget.OnHeightChanged += SetupPositionWhenTargetHeightChanged;
            }
        }



        //Type2: target widget which can send us event about offset of it's height
        if (_targetOffsetChangableManager != null)
        {
            _targetOffsetChangableManager.OffsetsHaveJustBeenControlled -=  SetupPositionWhenTargetOffsetChanged;
            _targetOffsetChangableManager = null;
        }

        // Links to another ChatWidgetOffsetManager so this widget is placed right after that one
        // places itself. The links must not form a cycle, because each placement raises the event
        // the other manager listens to.
        if (TargetOffsetChangableType != null && ControlType == OffsetControlType.TargetOffsetControled)
        {
            _targetOffsetChangableManager = TargetOffsetChangableType.GetComponent<ChatWidgetOffsetManager>();

            if (_targetOffsetChangableManager != null)
            {
                _targetOffsetChangableManager.OffsetsHaveJustBeenControlled += SetupPositionWhenTargetOffsetChanged;
            }
        }
    }


    public void SetupPosition()
    {
        // Places the widget without waiting for an event, for example after setup. The chosen
        // method still raises OffsetsHaveJustBeenControlled.
        switch ( ControlType )
        {
            case OffsetControlType.TargetHeightChanged:
                SetupPositionWhenTargetHeightChanged();
                break;

            case OffsetControlType.TargetOffsetControled:
                SetupPositionWhenTargetOffsetChanged();
                break;

            default:
                break;
        }
    }


    public void SetupPositionWhenTargetHeightChanged()
    {
        // Nothing is placed or announced until InitData has found the widget and a Target is set.
        if (_widget == null || Target == null)
        {
            return;
        }

        // X is measured from Target's centre, so half its width reaches an edge. Example: Target
        // width 200 with LeftOffset 10 gives X = -100 + 10 = -90 for left anchors, and RightOffset
        // 10 gives X = 90 for right anchors.
        switch ( WidgetAnchor )
        {
            // bottom center
            case TextAnchor.LowerCenter:
                // Lower anchors use Target's height. Example: height 120 and BottomOffset 8 give Y
                // = 112. A label with empty text has height 0, which gives Y = -BottomOffset.
                _widget.Transform.Y = GetHeight(Target) - BottomOffset;
                _widget.Transform.X = 0;
                break;

            // bottom left
            case TextAnchor.LowerLeft:
                _widget.Transform.Y = GetHeight(Target) - BottomOffset;
                _widget.Transform.X = -Target.Transform.Width / 2 + LeftOffset;
                break;

            // bottom right
            case TextAnchor.LowerRight:
                _widget.Transform.Y = GetHeight(Target) - BottomOffset;
                _widget.Transform.X = Target.Transform.Width / 2 - RightOffset;
                break;

            // middle center
            case TextAnchor.MiddleCenter:
                // Middle anchors pin Y to 0 and ignore both TopOffset and BottomOffset.
                _widget.Transform.Y = 0;
                _widget.Transform.X = 0;
                break;

             // middle left
             case TextAnchor.MiddleLeft:
                _widget.Transform.Y = 0;
                _widget.Transform.X = -Target.Transform.Width / 2 + LeftOffset;
                break;

            // middle right
            case TextAnchor.MiddleRight:
                _widget.Transform.Y = 0;
                _widget.Transform.X = Target.Transform.Width / 2 - RightOffset;
                break;

            // upper center
            case TextAnchor.UpperCenter:
                // Upper anchors use TopOffset alone, whatever Target's height is.
                _widget.Transform.Y = TopOffset;
                _widget.Transform.X = 0;
                break;

            // upper left
            case TextAnchor.UpperLeft:
                _widget.Transform.Y = TopOffset;
                _widget.Transform.X = -Target.Transform.Width / 2 + LeftOffset;
                break;

             // upper right
            case TextAnchor.UpperRight:
                _widget.Transform.Y = TopOffset;
                _widget.Transform.X = Target.Transform.Width / 2 - RightOffset;
                break;

            // TextAnchor has nine values and every one is handled above. This default only catches
            // cast values, and it still updates the transform and raises the event.
            default:
                break;
        }

        // Called before the event, so listeners run after the transform has been updated.
        _widget.Transform.UpdateTransform();

        if (OffsetsHaveJustBeenControlled != null)
        {
            OffsetsHaveJustBeenControlled();
        }
    }



    public void SetupPositionWhenTargetOffsetChanged()
    {
        // Same guard as the height path: this needs the cached widget and a source widget.
        if (_widget == null || TargetOffsetChangableType == null)
        {
            return;
        }

        // Only an exact PureFXFLabelWidget uses its full height here; other widgets, label
        // subclasses included, use half. Example: a plain widget 40 high gives half = 20, while a
        // label whose text measures 40 high gives 40.
        float half = (TargetOffsetChangableType.GetType() == typeof(PureFXFLabelWidget)) ? GetHeight(TargetOffsetChangableType) : GetHeight(TargetOffsetChangableType) / 2;

        // Places this widget outside the source widget's box: X steps past its left or right edge
        // by the matching offset, and Y steps past its top or bottom. Example: source X 0, width
        // 100 and LeftOffset 6 give X = -56; source Y 50, half 20 and TopOffset 5 give Y = 75 for
        // lower anchors.
        switch ( WidgetAnchor )
        {
            // bottom center
            case TextAnchor.LowerCenter:
                _widget.Transform.Y = TargetOffsetChangableType.Transform.Y + half + TopOffset;
                _widget.Transform.X =  0;
                break;

            // bottom left
            case TextAnchor.LowerLeft:
                _widget.Transform.Y = TargetOffsetChangableType.Transform.Y + half + TopOffset;
                _widget.Transform.X = TargetOffsetChangableType.Transform.X - TargetOffsetChangableType.Transform.Width / 2 - LeftOffset;
                break;

            // bottom right
            case TextAnchor.LowerRight:
                _widget.Transform.Y = TargetOffsetChangableType.Transform.Y + half + TopOffset;
                _widget.Transform.X = TargetOffsetChangableType.Transform.X + TargetOffsetChangableType.Transform.Width / 2 + RightOffset;
                break;

            // middle center
            case TextAnchor.MiddleCenter:
                // Middle anchors ignore the source's Y and pin Y to 0.
                _widget.Transform.Y = 0;
                _widget.Transform.X = 0;
                break;

             // middle left
            case TextAnchor.MiddleLeft:
                _widget.Transform.Y = 0;
                _widget.Transform.X = TargetOffsetChangableType.Transform.X - TargetOffsetChangableType.Transform.Width / 2 - LeftOffset;
                break;

            // middle right
            case TextAnchor.MiddleRight:
                _widget.Transform.Y = 0;
                _widget.Transform.X = TargetOffsetChangableType.Transform.X + TargetOffsetChangableType.Transform.Width / 2 + RightOffset;
                break;

            // upper center
            case TextAnchor.UpperCenter:
                // Upper anchors subtract half and BottomOffset. Example: source Y 50, half 20 and
                // BottomOffset 5 give Y = 25. In this method lower anchors take TopOffset and
                // upper anchors take BottomOffset.
                _widget.Transform.Y = TargetOffsetChangableType.Transform.Y - half - BottomOffset;
                _widget.Transform.X = 0;
                break;

            // upper left
            case TextAnchor.UpperLeft:
                _widget.Transform.Y = TargetOffsetChangableType.Transform.Y - half - BottomOffset;
                _widget.Transform.X = TargetOffsetChangableType.Transform.X - TargetOffsetChangableType.Transform.Width / 2 - LeftOffset;
                break;

             // upper right
            case TextAnchor.UpperRight:
                _widget.Transform.Y = TargetOffsetChangableType.Transform.Y - half - BottomOffset;
                _widget.Transform.X = TargetOffsetChangableType.Transform.X + TargetOffsetChangableType.Transform.Width / 2 + RightOffset;
                break;

            default:
                break;
        }

        _widget.Transform.UpdateTransform();

        if (OffsetsHaveJustBeenControlled != null)
        {
            OffsetsHaveJustBeenControlled();
        }
    }

    /// <summary>
    /// Returns the height used for placement. A PureFXFLabelWidget reports its measured text height
    /// rather than its box. If its FXF_Text is unset it falls back to the box height, and empty
    /// text counts as 0, so an empty label takes no vertical room. A null argument throws; both
    /// callers check for null first.
    /// </summary>
    public float GetHeight(PureWidget w)
    {
        if (w.GetType() == typeof(PureFXFLabelWidget))
        {
            FXF_Text tText = (w as PureFXFLabelWidget).GetFXFText();

            if (tText == null)
            {
                return w.Transform.Height;     //widget isn't initialized
            }

            //emty string return 0 height
            if (string.IsNullOrEmpty(tText.Text))
            {
                return 0;
            }

            return tText.GetTextDimension(false).y;
        }


        return w.Transform.Height;
    }

}
