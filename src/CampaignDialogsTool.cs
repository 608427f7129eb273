/*
 * Shows one campaign mission in the shared tutorial dialog and routes its buttons. AddForm
 * subscribes four callbacks, registers and shows the form, then InitForm fills in the avatar,
 * buttons and texts from the active campaign. RemoveAllForms takes the same callbacks off. OK
 * starts the active mission, the second button hands over to the parent's all-missions view, and
 * every way of closing destroys the tool.
 */
using System.Collections.Generic;

public class CampaignDialogsTool : ToolBase
{
    private QuestDetails _activeCampaign;
    private bool _clickAllowed = true;

    public CampaignDialogsTool(MapView view, QuestDetails activeCampaign)
        : base(view, true)
    {
        CameraCallbacksHere = true;
        _activeCampaign = activeCampaign;
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormTutorial).Name)
        {
            FormTutorial form = MonoSingleton<GUIBehaviour>.Get.FindForm<FormTutorial>();
            form.OnCloseClickedCallback += OnCloseHandler;
            // The normal close and the forced close go to the same handler.
            form.OnForceCloseClickedCallback += OnCloseHandler;
            form.OnOkCallback += OnStartMissionHandler;
            form.OnSecondButtonCallback += ShowAllCampaignHandler;
            Forms.Add(form);
            ShowForm(form);
            // InitForm looks the form up with FindForm, so it runs only after the form has been
            // added to Forms.
            InitForm();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormTutorial).Name);
    }
    
    public override void RemoveAllForms()
    {
        FormTutorial form = FindForm<FormTutorial>();
        if (form != null)
        {
            form.OnCloseClickedCallback -= OnCloseHandler;
            form.OnForceCloseClickedCallback -= OnCloseHandler;
            form.OnOkCallback -= OnStartMissionHandler;
            form.OnSecondButtonCallback -= ShowAllCampaignHandler;
        }
    }

    private void InitForm()
    {
        // Without an active campaign, this method sets none of the form's texts or buttons.
        if (_activeCampaign == null)
        {
            return;
        }

        FormTutorial form = FindForm<FormTutorial>();
        if (form == null)
        {
            return;
        }

        form.Avatar = FormTutorial.Avatars.ally;
        form.ShowCloseButton();
        form.ShowSecondButton();
        // Title and description come from the quest, and the two button labels are fixed dialog
        // strings.
        form.SetAllMessages(
            _activeCampaign.Title,
            _activeCampaign.Description,
            GlobalConstants.DialogStrings.AttackMission,
            GlobalConstants.DialogStrings.AllMissions
        );
    }

    private void OnCloseHandler(PureGUI.PureForm form)
    {
        Destroy();
    }

    /// <summary>
    /// A null campaign just closes the dialog. Otherwise the mission is started by its id, and this
    /// handler itself does not destroy the tool.
    /// </summary>
    private void OnStartMissionHandler(string className, Dictionary<string, object> params_)
    {
        if (_activeCampaign == null)
        {
            Destroy();
            return;
        }

        ExecuteCampaign(_activeCampaign.Id);
    }

    private void ShowAllCampaignHandler()
    {
        // The parent is read before Destroy, and all missions are opened afterwards. If the parent
        // is not a MainBuilderTool, the dialog only closes.
        MainBuilderTool tool = ParentTool as MainBuilderTool;
        
        Destroy();

        if (tool != null)
        {
            tool.OpenAllMissions();
        }
    }

    protected override void OnCloseMessage()
    {
        // Close messages also end the dialog.
        Destroy();
    }
}
