/*
 * Shows the player's builder count as "current/limit" from the UserInfo singleton and moves a
 * group of widgets vertically depending on whether the gold-ore GUI feature is on. A click on the
 * drone icon becomes a dictionary of hint-popup data passed to OnIconDronClicked. A MoreDrones
 * message is forwarded to OnMoreDronesCallback. The icon handler is attached in OnEnable and
 * detached in OnDisable, so each enable is paired with one disable.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormDron : PureForm
{
    public PureFXFLabelWidget BuildersCounter;
    public PureSprite IconDronSprite;
    public PureFXFLabelWidget LabelSprite;

    public Callback OnMoreDronesCallback;
    public OnClickedForPopup OnIconDronClicked;

    public PureWidget YControlableGroup;
    /// <summary>
    /// Null until the first layout pass, so the group's design-time Y is captured once and can be
    /// restored whenever the feature is on again.
    /// </summary>
    private float? _initialY;
    public float YWithoutGoldOre = 0f;

    protected override void OnEnable()
    {
        base.OnEnable();

        LabelSprite.Text = GlobalConstants.GuiButtons.DronesText;
        IconDronSprite.Clicked += IconDronSpriteClicked;
        UpdateWidgets();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        IconDronSprite.Clicked -= IconDronSpriteClicked;
    }

    public override void UpdateWidgets()
    {
        // For example, 2 builders with a limit of 5 display as "2/5".
        BuildersCounter.Text = string.Format("{0}/{1}", MonoSingleton<UserInfo>.get.builders, MonoSingleton<UserInfo>.get.buildersLimit);

        ControlElementsYByGoldOreVisibility();
    }

    private void ControlElementsYByGoldOreVisibility()
    {
        if (_initialY == null)
            _initialY = YControlableGroup.Transform.Y;

        // With the feature off, the group goes to YWithoutGoldOre, which defaults to 0.
        float newY = Feature.GoldOreGUI() ? _initialY.Value : YWithoutGoldOre;
        // The transform is rebuilt only when the position actually changes.
        if (newY != YControlableGroup.Transform.Y)
        {
            YControlableGroup.Transform.Y = newY;
            YControlableGroup.Transform.UpdateTransform();
        }
    }

    private void MoreDrones_PureMessage(object sender)
    {
        if (OnMoreDronesCallback != null)
            OnMoreDronesCallback();
    }

    private void IconDronSpriteClicked(object obj)
    {
        if (OnIconDronClicked != null)
        {
            // The popup receives its title, hint message code and button text under these three
            // keys.
            var data = new Dictionary<string, object>
            {
                {"title", GlobalConstants.GuiButtons.DronesText},
                {"message_code", GlobalConstants.GuiHintsButtons.HintDrons},
                {"buttonText", GlobalConstants.DialogStrings.Ok}
            };

            OnIconDronClicked(data);
        }
    }
}
