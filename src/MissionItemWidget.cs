#region Using Directives
// Unity
using UnityEngine;
using System.Collections.Generic;

// PureGUI
using PureGUI;
#endregion


#region Class Decl: MissionItemWidget

/// <summary>
/// A campaign map node for one quest, showing its name, select and attack buttons, up to five stars
/// and a connector line coloured by quest status.
/// </summary>
[AddComponentMenu("PureGUI/Widgets/MissionItemWidget")]
public class MissionItemWidget : PureScrollItem
{
    #region Variables

    public static string WidgetName = string.Empty;

    public PureWidget CircleDragBorder;
    public PureButton AttackButton;
    public PureFXFLabelWidget AttackButtonText;
    public PureButton SelectMissionButton;

    public PureSprite Star1;
    public PureSprite Star2;
    public PureSprite Star3;
    public PureSprite Star4;
    public PureSprite Star5;
    public PureSprite TargetIcon;

    public PureSprite LineUp;
    public PureSprite LineDown;

    public PureFXFLabelWidget MissionName;

    public exSpriteFontStyle AvailableMissionTextStyle;
    public exSpriteFontStyle UnavailableMissionTextStyle;

    private List<PureSprite> _stars;
    private FormCampaign _formCampaign;

    /// <summary>
    /// Status colours shared by the select button and the connector line; the not-available colour
    /// is half transparent.
    /// </summary>
    private Color _notAvailableColor = new Color(0.15f, 0.58f, 0.80f, 0.5f);
    private Color _availableColor = new Color(0.35f, 0.78f, 1.0f);
    private Color _finishedColor = new Color(0.41f, 0.71f, 0.19f);

    #endregion


    #region Properties
    #endregion


    #region Methods

    /// <summary>
    /// The root Y recorded on the first Refresh. Later Refreshes offset from this baseline, so the
    /// 25-unit shift never accumulates.
    /// </summary>
    private float m_RootStartPositionY;

    protected override void OnEnable()
    {
        base.OnEnable();
        // The attack caption is read again from the global constants each time the widget is
        // enabled.
        AttackButtonText.Text = GlobalConstants.FormCampaignConstants.AttackButtonText;
    }

    public override void Refresh(IScrollItemData data)
    {
        if (_formCampaign == null)
        {
            // The owning FormCampaign is looked up once on the root transform. If it isn't found,
            // the selected-quest checks below are skipped.
            _formCampaign = PureTransformHelper.GetRoot(Transform).GetComponent<FormCampaign>();
            m_RootStartPositionY = RootWidget.Transform.Y;
        }

        if (_stars == null)
        {
            _stars = new List<PureSprite>(){Star1,Star2, Star3, Star4, Star5};
        }

        QuestDetails questDetails = data as QuestDetails;

        MissionName.Text = questDetails.Name;
        // Both buttons carry the quest id as their content string.
        AttackButton.Content.ContentString = questDetails.Id.ToString();
        SelectMissionButton.Content.ContentString = questDetails.Id.ToString();

        if (_formCampaign != null)
        {
            // Only the quest whose id equals the campaign's SelectedQuestId shows the attack
            // button and the target icon.
            AttackButton.Active = questDetails.Id == _formCampaign.SelectedQuestId;
            TargetIcon.Active =  questDetails.Id == _formCampaign.SelectedQuestId;
        }

        // Defaults are reset before the status branches, so the unavailable text style from a
        // NotStarted quest doesn't carry over to the next quest.
        SelectMissionButton.SetWidgetLogicState(WIDGET_VISUAL_STATE_ENUM.Normal);
        SelectMissionButton.Enabled = true;
        MissionName.FontStyle = AvailableMissionTextStyle;

        CircleDragBorder.Active = false;


        PureGUI.PureSprite lineSprite;
        // Nodes alternate up and down. MissionIdx 3 moves the root to baseline minus 25 and shows
        // LineDown; MissionIdx 4 moves it to baseline plus 25 and shows LineUp. Only the visible
        // line gets the status colour below.
        if (questDetails.MissionIdx % 2 != 0)
        {
            LineUp.Active = false;
            LineDown.Active = true;
            RootWidget.Transform.Y = m_RootStartPositionY-25;
            lineSprite = LineDown;
        }
        else
        {
            LineUp.Active = true;
            LineDown.Active = false;
            RootWidget.Transform.Y = m_RootStartPositionY + 25;
            lineSprite = LineUp;
        }

        if (questDetails.Status == QuestStatus.Finished)
        {
            SelectMissionButton.NormalState.Color = _finishedColor;
            // A finished quest marked last_finished_item draws its line in the available colour
            // instead of the finished one.
            if (questDetails.last_finished_item)
                lineSprite.Color = _availableColor;
            else
                lineSprite.Color = _finishedColor;
        }
        else if (questDetails.Status == QuestStatus.Started)
        {
            SelectMissionButton.NormalState.Color = _availableColor;
            lineSprite.Color = _notAvailableColor;
        }
        else if (questDetails.Status == QuestStatus.NotStarted)
        {
            // NotStarted quests also hide the attack button, even when they are selected.
            MissionName.FontStyle = UnavailableMissionTextStyle; 
            SelectMissionButton.NormalState.Color = _notAvailableColor;
            lineSprite.Color = _notAvailableColor;
            AttackButton.Active = false;
        }

        // The last node hides both lines, overriding the choice made above.
        if (questDetails.last_item)
        {
            LineUp.Active = false;
            LineDown.Active = false;
        }
        

        if (_stars != null)
        {
            foreach (PureSprite star in _stars)
            {
                star.Active = false;
            }

            // Stars are lit in order starting from Star1, so Stars = 3 lights Star1 to Star3.
            for (int i = 0; i < questDetails.Stars; i++)
            {
                _stars[i].Active = true;
            }
        }
    }

    #endregion
}

#endregion
