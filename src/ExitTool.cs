/// <summary>
/// Asks the player to confirm leaving the application through a FormQuit dialog. Yes destroys the
/// tool and then sends the application to the background through Backgrounder. No only destroys the
/// tool. The two callbacks are attached when the form is added and detached in RemoveAllForms.
/// </summary>
public class ExitTool : ToolBase
{
    public ExitTool(MapView view) : base(view)
    { }

    protected override void Initialize()
    { }

    protected override void UnsubscribeToEvents()
    { }

    public override void AddForm(string type)
    {
        if (type == typeof(FormQuit).Name)
        {
            var frm = GUIBehaviour.get.FindForm<FormQuit>();
            frm.YesCallback += OnYesClicked;
            frm.NoCallback += OnNoClicked;
            Forms.Add(frm);
			frm.SetMessage(GlobalConstants.DialogStrings.AreYouSure,GlobalConstants.DialogStrings.ExitApplication , null);
            ShowForm(frm);
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormQuit).Name);
    }

    public override void RemoveAllForms()
    {
        var frm = FindForm<FormQuit>();
        if (frm != null)
        {
            frm.YesCallback -= OnYesClicked;
            frm.NoCallback -= OnNoClicked;
        }
    }

    private void OnYesClicked(object param)
    {
        Destroy();
		Backgrounder.getToBackground();
    }

    private void OnNoClicked()
    {
        Destroy();
    }
}
