/*
 * Runs the campaign screen: a mission list with one mission selected, plus totals of the loot
 * still available. SetupTool lets the base set up first, then pushes the quest list and the
 * selected mission id onto FormCampaign. It also recomputes the mineral, uranium and crystal
 * totals onto the form's counters. The close button destroys the tool once, and the attack
 * callback starts a mission. The marker form is closed whenever a child tool is added or this tool
 * is destroyed, and the highlight is rechecked when a child is removed.
 */
using System;
using System.Collections.Generic;

public class CampaignTool : ToolBase
{
    public static bool CampaignClicked = false;
    public static Type[] ToolForms = new Type[] { typeof(FormCampaign) };

    private List<QuestDetails> _campaign;
    private bool _closeFormClicked = false;
    /// <summary>
    /// Stays zero when no active campaign is passed in, and is handed to SelectMission.
    /// </summary>
    private int _activeMissionId = 0;

    public CampaignTool(MapView view, List<QuestDetails> campaign, QuestDetails activeCampaign)
        : base(view, true)
    {
        if (activeCampaign != null)
        {
            _activeMissionId = activeCampaign.Id;
        }

        _campaign = campaign;
    }

    public override void SetupTool()
    {
        base.SetupTool();

        // If FindForm finds no FormCampaign at this point, the totals are still computed but
        // nothing is shown.
        UpdateFormCampaign();
    }

    private void CalculateTotalAvailableLootAndUpdateTotalLootText()
    {
        if (_campaign == null)
        {
            return;
        }

        // Minerals and uranium are summed over every quest; for example, quests with 100 and 250
        // minerals give 350.
        int totalMinerals = 0;
        int totalUranium = 0;
        int totalCrystals = 0;

        for (int i = 0; i < _campaign.Count; ++i)
        {
            QuestDetails quest = _campaign[i];
            totalMinerals += quest.available_loot_minerals;
            totalUranium += quest.available_loot_uranium;
            
            // Crystals are counted, not summed. One is added for each quest whose crystal type is
            // not none and whose crystal_earned in our world is still 0, so two such quests, one
            // already earned, show 1.
            if (quest.available_loot_crystal != CrystalType.none)
            {
                if (ClassSingleton<LibModel>.Get.GetFromOurWorldNoDry("pve", quest.Id.ToString(), "crystal_earned") == 0)
                {
                    ++totalCrystals;
                }
            }
        }

        FormCampaign tempFormCampaign = FindForm<FormCampaign>();
        if (tempFormCampaign != null)
        {
            tempFormCampaign.TotalMineralsCounter.Text = PureGUI.PureTextHelper.ToDigitNumber(totalMinerals);
            tempFormCampaign.TotalUraniumsCounter.Text = PureGUI.PureTextHelper.ToDigitNumber(totalUranium);

            tempFormCampaign.TotalCrystalsCounter.Text = PureGUI.PureTextHelper.ToDigitNumber(totalCrystals);
            
            tempFormCampaign.UpdateWidgets();
        }
    }

    private void UpdateFormCampaign()
    {
        FormCampaign tempFormCampaign = FindForm<FormCampaign>();
        if (tempFormCampaign != null)
        {
            tempFormCampaign.Campaign = _campaign;
            tempFormCampaign.SelectMission(_activeMissionId);
        }

        CalculateTotalAvailableLootAndUpdateTotalLootText();
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormCampaign).Name)
        {
            FormCampaign form = MonoSingleton<GUIBehaviour>.Get.FindForm<FormCampaign>();
            form.OnCloseClickedCallback += OnCloseForm;
            form.AttackCallback += ExecuteCampaign;
            Forms.Add(form);
            ShowForm(form);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormCampaign).Name);
    }

    public override void RemoveAllForms()
    {
        FormCampaign form = FindForm<FormCampaign>();
        if (form != null)
        {
            form.OnCloseClickedCallback -= OnCloseForm;
            form.AttackCallback -= ExecuteCampaign;
        }
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    private void OnCloseForm()
    {
        // Stops a second click from destroying the tool twice.
        if (_closeFormClicked)
        {
            return;
        }

        _closeFormClicked = true;
        Destroy();
    }

    public override void CheckMarker()
    {
        if (_isDestroying)
        {
            return;
        }

        // Turns the highlight off on the campaign form, and is skipped while the tool is being
        // destroyed.
        EnableHighlight(FindForm<FormCampaign>(), false);
    }

    public override void AddChildTool(ToolBase nextTool)
    {
        base.AddChildTool(nextTool);

        // The marker form is closed first, then the new child checks its own marker.
        CloseMarkerForm();
        nextTool.CheckMarker();
    }

    protected override void OnChildRemoved()
    {
        // The highlight is rechecked before the base removal handling runs.
        CheckMarker();
        base.OnChildRemoved();
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // A second Destroy call returns at once. The marker form is closed before the base
        // teardown.
        if (_isDestroying)
        {
            return;
        }

        CloseMarkerForm();
        base.Destroy();
    }
}
