using PureGUI;

/// <summary>
/// Debug panel of stage builds. Its check box sets TestNoConsume, which makes spice purchases ask
/// the server not to consume the store purchase (BuySpiceAction).
/// </summary>
public class FormDebugInfo : PureForm
{
    public static bool TestNoConsume;

    public PureCheckBox TestNoConsumeCheckBox;

    protected override void OnEnable()
    {
        base.OnEnable();
        UpdateWidgets();
    }

    public override void UpdateWidgets()
    {
        TestNoConsumeCheckBox.IsChecked = TestNoConsume;
    }

    private void TestNoConsume_PureMessage(object sender)
    {
        TestNoConsume = TestNoConsumeCheckBox.IsChecked;
    }

    private void Close_PureMessage(object sender)
    {
        Close();
    }
}
