/*
 * Builds the share-replay dialog: Init, the only caller of PlaceButtons, creates the fixed list of
 * four share groups once, refreshes the labels, then lays out whichever groups apply to this
 * platform and feature set. Layout sizes the window to fit the widest label and spaces the visible
 * groups evenly around the centre. Buttons are greyed out for accounts the user has not linked,
 * and the separate icon appears only when a message dialog can be shown and a listed quest is
 * active. Clicks go to the public callbacks, each skipped when unassigned.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using PureGUI;

[Serializable]
public class FormSharingReplay : PureForm
{
    /// <summary>
    /// Layout units used by PlaceButtons: gap between groups, lower bound on window width, and
    /// margin on each side.
    /// </summary>
    public float spacing = 5;
    public float minWindowWidth = 400;
    public float padding = 10;

    public Callback CloseCallback;

    public BorderedWindowSizeManager SizeManager;

    public PureWidget ButtonsGroup;
    public PureWidget SquadGroup;
    public PureWidget FacebookGroup;
    public PureWidget GoogleGroup;
    public PureWidget TwitterGroup;

    private List<PureWidget> buttons;

    public PureButton SquadButton;
    public PureButton FacebookButton;
    public PureButton GoogleButton;
    public PureButton TwitterButton;

    public PureSprite RedminIcon;

    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget TextSquad;
    public PureFXFLabelWidget TextFacebook;
    public PureFXFLabelWidget TextGoogle;
    public PureFXFLabelWidget TextTwitter;

    public Callback ShareToSquadCallback;
    public Callback ShareToFacebookCallback;
    public Callback ShareToGoogleCallback;
    public Callback ShareToTwitterCallback;

    protected override void OnEnable()
    {
        base.OnEnable();
        LocalizeLocalizableSpritesTexts();
    }

    private void LocalizeLocalizableSpritesTexts()
    {
        TitleText.Text = GlobalConstants.FormSharingReplayConstants.TitleText;
        TextSquad.Text = GlobalConstants.FormSharingReplayConstants.ShareToSquadText;
        TextFacebook.Text = GlobalConstants.FormSharingReplayConstants.ShareToFacebookText;
        TextGoogle.Text = GlobalConstants.FormSharingReplayConstants.ShareToGoogleText;        
        TextTwitter.Text = GlobalConstants.FormSharingReplayConstants.ShareToTwitterText;
    }

    public void Init()
    {
        // The list is built only on the first call and reused afterwards; its order fixes the
        // left-to-right order of the groups.
        if (buttons == null)
        {
            buttons = new List<PureWidget>() 
            {
                this.SquadGroup, 
                this.FacebookGroup, 
                this.GoogleGroup, 
                this.TwitterGroup
            };
        }

        LocalizeLocalizableSpritesTexts();

        PlaceButtons(); 

        // The icon shows only when a message dialog can be presented and some configured quest is
        // active; it is greyed when the user has no Facebook link.
        RedminIcon.Active = MonoSingleton<SocialAPI>.get.CanPresentMessageDialog() && IsFBMessageQuestsActive();
        RedminIcon.SetGrayscalesValueForStates(!MonoSingleton<SocialAPI>.get.SocialUser.has_fb());
    }

    private bool IsFBMessageQuestsActive()
    {
        // A null quest list counts as no active quest, and so does an empty one, since the loop
        // then finds nothing.
        if (ConfigConstants.fb_messages_quests == null)
        {
            return false;
        }

        foreach (string quest in ConfigConstants.fb_messages_quests)
        {
            if (ClassSingleton<LibModel>.get.IsQuestActive(quest))
            {
                return true;
            }
        }

        return false;         
    }

    public void ControlFacebookButton()  {
        FacebookButton.SetGrayscalesValueForStates(!MonoSingleton<SocialAPI>.get.SocialUser.has_fb());
    }

    private void PlaceButtons()
    {
        SquadGroup.Active = true;
        FacebookGroup.Active = true;
        GoogleGroup.Active = PlatformHelper.currentPlatform() == Platforms.android;
        TwitterGroup.Active = Feature.TwitterEnabled();

        // Squad and Facebook are set active just above, so this list always holds at least those
        // two groups.
        List<PureWidget> enabledButtons = buttons.FindAll( delegate(PureWidget b) {return b.Active;} );

        // Width is margins plus gaps plus one column per group at the widest label; e.g. with the
        // defaults (padding 10, spacing 5) and three groups whose widest label is 150, that gives
        // 20 + 10 + 450 = 480, above the 400 minimum.
        float requiredWidth = 2 * padding + (enabledButtons.Count - 1) * spacing;        
        float maxTextWidth = float.MinValue;

        enabledButtons.ForEach(delegate(PureWidget b) 
        {
            PureFXFLabelWidget labelComponent = b.gameObject.GetComponentInChildren<PureFXFLabelWidget>();
            maxTextWidth = Mathf.Max(maxTextWidth, PureTextHelper.GetTextWidth(labelComponent));
        });

        requiredWidth += (enabledButtons.Count) * maxTextWidth;

        float windowWidth = Mathf.Max(this.minWindowWidth, requiredWidth);

        SizeManager.Width = windowWidth;

        if (enabledButtons.Count > 0)
        {
            // Groups are centred on x = 0: continuing the example, step = (480 - 20) / 3 ≈ 153.3
            // and the positions are -153.3, 0 and 153.3.
            float step = (windowWidth - 2 * padding) / enabledButtons.Count;
            float xPos = -(enabledButtons.Count - 1) / 2f * step;
            foreach (PureWidget widget in enabledButtons)
            {
                widget.Transform.X = xPos;
                xPos += step;
            }
        }

        GoogleButton.SetGrayscalesValueForStates(!MonoSingleton<SocialAPI>.get.SocialUser.has_gc());
        ControlFacebookButton();

        // All four transforms are refreshed after the X changes, hidden ones included.
        SquadGroup.Transform.UpdateTransform();
        FacebookGroup.Transform.UpdateTransform();
        GoogleGroup.Transform.UpdateTransform();
        TwitterGroup.Transform.UpdateTransform();
    }

    void CloseShareReplayForm_PureMessage(object sender)
    {
        if (CloseCallback != null)
        {
            CloseCallback();
        }
        return;
    }

    void ShareToSquadClicked_PureMessage(object sender)
    {
        if (ShareToSquadCallback != null)
        {
            ShareToSquadCallback();
        }
    }

    void ShareToFacebookClicked_PureMessage(object sender)
    {
        if (ShareToFacebookCallback != null)
        {
            ShareToFacebookCallback();
        }
    }

    void ShareToGoogleClicked_PureMessage(object sender)
    {
        if (ShareToGoogleCallback != null)
        {
            ShareToGoogleCallback();
        }
    }

    void ShareToTwitterClicked_PureMessage(object sender)
    {
        if (ShareToTwitterCallback != null)
        {
            ShareToTwitterCallback();
        }
    }
}
