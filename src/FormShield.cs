/*
 * Shows the shield button with a countdown label: UpdateWidgets writes either the no-shield text
 * or the formatted remaining time from ShieldSeconds, so owning code sets that field and then
 * calls UpdateWidgets. Clicking the icon sprite opens a popup through OnIconShieldClicked, while
 * the OpenShield message goes to OpenShieldCallback.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class FormShield : PureForm
{
    public PureSprite IconShieldSprite;
    public PureFXFLabelWidget LabelSprite;

    public Callback OpenShieldCallback;
    public OnClickedForPopup OnIconShieldClicked;

    [HideInInspector]
    public int ShieldSeconds;

    public PureFXFLabelWidget CounterShield;

    protected override void OnEnable()
    {
        base.OnEnable();
        LabelSprite.Text = GlobalConstants.GuiButtons.ShieldText;
        IconShieldSprite.Clicked += IconShieldSpriteClicked;
        UpdateWidgets();        
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        IconShieldSprite.Clicked -= IconShieldSpriteClicked;
    }

    private void OpenShield_PureMessage(object sender)
    {
        if (OpenShieldCallback != null)
        {
            OpenShieldCallback();
        }

        return;
    }

    public override void UpdateWidgets()
    {
        // Zero seconds shows the no-shield text rather than a formatted zero; any other value,
        // negative included, goes to the formatter.
        if (ShieldSeconds == 0)
        {
            CounterShield.Text = GlobalConstants.GuiButtons.ShieldNoneText;
        }
        else
        {
            CounterShield.Text = FormUtility.FormatSecondsForShield(ShieldSeconds);
        }
    }

    private void IconShieldSpriteClicked(object obj)
    {
        if (OnIconShieldClicked != null)
        {
            // The popup content is passed as a dictionary under these key names, built fresh on
            // each click.
            Dictionary<string, object> paramsDictionary = new Dictionary<string, object>();
            paramsDictionary.Add("title", GlobalConstants.GuiButtons.ShieldText);
            paramsDictionary.Add("message_code", GlobalConstants.GuiHintsButtons.HintShield);
            paramsDictionary.Add("buttonText", GlobalConstants.DialogStrings.Ok);
            OnIconShieldClicked(paramsDictionary);
        }
    }
}
