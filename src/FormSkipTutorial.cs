/*
 * Shows the skip-tutorial overlay, with a skip button, a social network button and top and bottom
 * borders that can slide along an animation curve. While a screenshot is opening or closing, the
 * snapshot layer callback moves the form to FormScreenshotProcessDepth and hides its content. When
 * that ends, it puts back the depth recorded on the first callback. Clicks only invoke the
 * assigned callbacks.
 */
using System.Collections;
using PureGUI;
using UnityEngine;

public class FormSkipTutorial : PureForm
{
  public const float DELAY_FOR_SKIP_TUTORIAL = 13f;
  public int FormScreenshotProcessDepth = 990;
  public AnimationCurve BordersCurve;
  public PureWidget MainWidget;
  public PureWidget TopBorder;
  public PureWidget BottomBorder;
  public PureWidget SkipTutorialWidget;
  public PureFXFLabelWidget SkipTutorialText;
  public PureFXFLabelWidget SocialInfoText;
  public Callback SkipClickedCallback;
  public Callback FacebookClickedCallback;
  private Job _bordersAnimationJob;
  private float _skipTutorialGroupYPosition;
  private bool _tutorGroupInitialized;
  /// <summary>
  /// Holds the form depth from before any screenshot. It stays null until the first snapshot
  /// callback records it.
  /// </summary>
  private int? _formInitDepth;
  private bool _subscribedToScreenshotCapture;

    private void onSkipClicked_PureMessage()
    {
        if(this.SkipClickedCallback != null)
        {
            this.SkipClickedCallback();
        }
    }

    private void onFacebookClicked_PureMessage()
    {
        if(this.FacebookClickedCallback != null)
        {
            this.FacebookClickedCallback();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.MainWidget.Active = true;
        this.SubscribeToScreenshotCapture();
        this.SkipTutorialText.Text = GlobalConstants.FormSkipTutorialConstants.SkipTutorial;
        this.SocialInfoText.Text = GlobalConstants.DialogStrings.SkipTutorAndEnterSocialNet;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.UnsubscribeFromScreenshotCapture();
    }

    private void SubscribeToScreenshotCapture()
    {
        // The flag prevents a second subscription when the form is enabled again, and nothing is
        // subscribed if the snapshot layer does not exist yet.
        if (!this._subscribedToScreenshotCapture && PureCamera.IsSnapshotLayerInstantiated)
        {
            this._subscribedToScreenshotCapture = true;
            PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback += new PureInBoolCallback(this.OnSnapShotHandler);
        }
    }

    private void UnsubscribeFromScreenshotCapture()
    {
        if (!PureCamera.IsSnapshotLayerInstantiated)
            return;
        PureCamera.SnapshotLayer.OnScreenshotStartOpenEndCloseAnimationCallback -= new PureInBoolCallback(this.OnSnapShotHandler);
        this._subscribedToScreenshotCapture = false;
    }

    /// <summary>
    /// On capture the form moves to FormScreenshotProcessDepth (990 by default) and hides
    /// MainWidget. When capture ends, the recorded depth and visibility come back. Both transforms
    /// are updated so the change shows at once.
    /// </summary>
    private void OnSnapShotHandler(bool m_isCapture)
    {
        this.ControlFormInitDepth();
        if (m_isCapture)
        {
            this.Transform.Depth = this.FormScreenshotProcessDepth;
            this.MainWidget.Active = false;
        }
        else
        {
            this.Transform.Depth = this._formInitDepth.Value;
            this.MainWidget.Active = true;
        }
        this.Transform.UpdateTransform();
        this.MainWidget.Transform.UpdateTransform();
    }

    /// <summary>
    /// Records the depth only once, so later captures restore the depth from before the first
    /// capture, not the screenshot depth.
    /// </summary>
    private void ControlFormInitDepth()
    {
        int? formInitDepth = this._formInitDepth;
        if (formInitDepth.HasValue)
            return;
        int depth = this.Transform.Depth;
        this._formInitDepth = new int?(depth);
    }

    public void StartAnimation()
    {
    }

    /// <summary>
    /// Uses Time.realtimeSinceStartup, so time scaling does not slow the borders. The loop runs
    /// while the elapsed seconds stay below BordersCurve.length.
    /// </summary>
    private IEnumerator BordersAnimationRoutine()
    {
        float started = Time.realtimeSinceStartup;
        while ((double) Time.realtimeSinceStartup - (double) started < this.BordersCurve.length)
        {
            float val = this.BordersCurve.Evaluate(Time.realtimeSinceStartup - started);
            // The curve value moves the top border up and mirrors it down for the bottom border,
            // and the skip widget follows the bottom border, offset by its stored base Y.
            this.TopBorder.Transform.Y = val;
            this.TopBorder.Transform.UpdateTransform();
            this.BottomBorder.Transform.Y = -val;
            this.BottomBorder.Transform.UpdateTransform();
            this.SkipTutorialWidget.Transform.Y = -val + this._skipTutorialGroupYPosition;
            this.SkipTutorialWidget.Transform.UpdateTransform();
            yield return null;
        }
    }

    public void StopAnimation()
    {
        if(this._bordersAnimationJob != null)
        {
            this._bordersAnimationJob.kill();
        }
    }
}
