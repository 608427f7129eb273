/*
 * Shows a tutorial text label as a generated sprite. Setup renders the label into a render
 * texture, places a PureSprite with that texture next to it and hides the label. Show defers
 * InitMessage to the next LateUpdate, which records the start time, builds the sprite and begins
 * the entrance animation that Update drives through PositionCurve and AlphaCurve. Hide plays the
 * same curves backwards and, once done, destroys the sprite and this GameObject. While the message
 * is shown, events from LostDeviceCheckerMgr rebuild the sprite from the label.
 */
using UnityEngine;
using PureGUI;

public class TutorialTextControl : MonoBehaviour
{
    PureFXFLabelWidget TextWidget;
    [HideInInspector]
    public AnimationCurve PositionCurve;
    [HideInInspector]
    public AnimationCurve AlphaCurve;

    float startTime;
    bool completed = true;
    bool fadeOut;
    Color spriteColor;
    PureTransform spriteTransform;
    PureTransform spriteParent;

    /// <summary>
    /// Guards against adding RestoreMessage to the manager events twice.
    /// </summary>
    bool _subscribedToLostDeviceCheckerMgr;
    void SubscribeToLostDeviceCheckerMgr()
    {
        if (_subscribedToLostDeviceCheckerMgr)
        {
            return;
        }

        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.CheckValidResourcesAfterPause += RestoreMessage;
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice += RestoreMessage;

        fxLog.Debug(this, "Subscribed To LostDeviceCheckerMgr");
        _subscribedToLostDeviceCheckerMgr = true;
    }

    void UnsubscribeFromLostDeviceCheckerMgr()
    {
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.CheckValidResourcesAfterPause -= RestoreMessage;
        SubsystemMgrBase<LostDeviceCheckerMgr>.instance.RestoreAfterLostDevice -= RestoreMessage;

        fxLog.Debug(this, "Unsubscribed From LostDeviceCheckerMgr");
        _subscribedToLostDeviceCheckerMgr = false;
    }

    #region Unity callbacks

    void OnDestroy()
    {
        UnsubscribeFromLostDeviceCheckerMgr();
    }

    /// <summary>
    /// Set by Show; InitMessage then runs in the next LateUpdate rather than inside Show itself.
    /// </summary>
    bool _initializeMessage = false;
    bool _restoreMessage = false;
    void LateUpdate()
    {
        if (_initializeMessage)
        {
            _initializeMessage = false;
            InitMessage();
        }
        else if (_restoreMessage)
        {
            _restoreMessage = false;
            RecreateMessage();
        }
    }

    void Update()
    {
        UpdateCurve();
    }


    #endregion
    public void SetupFromAnother(PureFXFLabelWidget sprite, PureTransform parent)
    {
        this.spriteTransform = sprite.Transform;
        this.spriteParent = this.spriteTransform.Parent;
        this.TextWidget = sprite;

        // Reparents this object beside the label; Setup then parents the generated sprite to the
        // same parent.
        gameObject.transform.parent = sprite.transform.parent;

    }

    public void Show()
    {
        gameObject.SetActive(true);

        _initializeMessage = true;
    }

    void InitMessage()
    {
        _restoreMessage = false;
        SubscribeToLostDeviceCheckerMgr();

        startTime = Time.realtimeSinceStartup;
        completed = false;
        fadeOut = false;

        RecreateMessage();

        UpdateCurve();
    }

    PureSprite spriteMessage = null;
    float startPosition;

    void Setup()
    {
        fxLog.Debug(this, "Setup -> create spriteMessage");

        // The label is enabled only for the render and disabled afterwards, leaving the sprite as
        // the visible copy.
        TextWidget.Active = true;

        RenderedToTextureObject rttObj = new RenderedToTextureObject();
        rttObj.SetRTT_POT_Type(RTT_POT_RENDER_TYPE.POT_NONE);

        rttObj.RenderGameObjectToTexture(TextWidget.gameObject);
        RenderTexture rttUrlTexture = rttObj.GetRTT();

        spriteMessage = new GameObject("_RTTSpriteMessage(generated)").AddComponent<PureSprite>();
        BadgeWidgetHelper.SetCustomTextureToSpriteResize(spriteMessage.NormalState, rttUrlTexture);

        spriteMessage.transform.parent = gameObject.transform.parent;

        float spriteWidth = spriteMessage.NormalState.Sprite.width;
        float textWidth = TextWidget.Transform.Width;
        // Centers the size difference: a sprite 300 wide over text 200 wide gives a shift of 50,
        // negated to -50 when the avatar is on the right.
        float shift = (spriteWidth - textWidth) * 0.5f;

        if (FormTutorial.AvatarPosition == FormTutorial.AvatarPositions.right)
        {
            shift *= -1;
        }

        spriteMessage.Transform.X = TextWidget.Transform.X + shift;

        float spriteHeight = spriteMessage.NormalState.Sprite.height;
        float textHeight = PureTextHelper.TextHeight(TextWidget);
        // Example: a sprite 100 high over text 60 high gives height 20 and Y = (60 + 20) * 0.5 =
        // 40.
        float height = (spriteHeight - textHeight) * 0.5f;
        spriteMessage.Transform.Y = (PureTextHelper.TextHeight(TextWidget) + height) * 0.5f;
        spriteMessage.Transform.Depth = TextWidget.Transform.Depth;

        // The resting Y and the base colour are saved so UpdateCurve can offset from them and
        // change only the alpha.
        startPosition = spriteMessage.Transform.Y;
        spriteColor = spriteMessage.Color;

        TextWidget.Active = false;
    }

    void RestoreMessage()
    {
        RecreateMessage();
    }

    void RecreateMessage()
    {
        // The previous sprite is destroyed first, so at most one generated sprite exists per
        // control.
        DestroySpriteMessage();
        Setup();
    }

    void DestroySpriteMessage()
    {
        if (spriteMessage != null)
        {
            Destroy(spriteMessage.gameObject);
            spriteMessage = null;
        }
    }

    public void Hide()
    {
        startTime = Time.realtimeSinceStartup;
        completed = false;
        fadeOut = true;

        // Lost-device rebuilds stop for the fade-out.
        UnsubscribeFromLostDeviceCheckerMgr();
    }

    public void HideImmediately()
    {
        DestroySpriteMessage();
        Destroy(gameObject);
    }

    public void UpdateCurve()
    {
        if (spriteMessage == null)
        {
            return;
        }

        if (!completed)
        {
            // Go down :
            if (!fadeOut)
            {
                // Requires PositionCurve to have at least one key. Its last key time is the
                // animation length, and AlphaCurve is sampled on the same clock.
                float lastTime = PositionCurve[PositionCurve.length - 1].time;
                float time = Mathf.Clamp(Time.realtimeSinceStartup - startTime, 0f, lastTime);

                float positionY = PositionCurve.Evaluate(time);

                if (spriteMessage != null)
                {
                    spriteMessage.Transform.Y = startPosition + positionY;

                    float alpha = AlphaCurve.Evaluate(time);
                    spriteColor.a = alpha;
                    spriteMessage.Color = spriteColor;
                }

                // Time is clamped, so it reaches lastTime exactly and the animation completes.
                if (Mathf.Abs(time - lastTime) < float.Epsilon)
                {
                    completed = true;
                }
            }
            else // Go up:
            {
                float lastTime = PositionCurve[PositionCurve.length - 1].time;
                float time = Mathf.Clamp(Time.realtimeSinceStartup - startTime, 0f, lastTime);

                // Sampling at lastTime - time runs the curves backwards: with lastTime 1 and 0.25
                // s elapsed, both curves are read at 0.75. The offset is subtracted from
                // startPosition instead of added.
                float positionY = PositionCurve.Evaluate(lastTime - time);

                if (spriteMessage != null)
                {
                    spriteMessage.Transform.Y = startPosition - positionY;

                    float alpha = AlphaCurve.Evaluate(lastTime - time);
                    spriteColor.a = alpha;
                    spriteMessage.Color = spriteColor;


                    spriteMessage.Transform.UpdateTransform();
                }

                if (Mathf.Abs(time - lastTime) < float.Epsilon)
                {
                    completed = true;
                }
            }
        }

        // Only a finished fade-out destroys the control; a finished entrance keeps the sprite at
        // its last frame.
        if (completed)
        {
            if (fadeOut)
            {
                HideImmediately();
            }
        }
    }
}
