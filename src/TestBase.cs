/// <summary>
/// A named test: its actions run in order on a fresh map. OnGui, when given, draws with GuiArgs
/// every frame while the test runs.
/// </summary>
public class TestBase
{
    public delegate void GuiDelegate(params object[] args);

    public string Name;
    public TestAction[] Actions;
    public GuiDelegate OnGui;
    public object[] GuiArgs;

    public TestBase(string name, TestAction[] actions, GuiDelegate onGui = null, params object[] guiArgs)
    {
        Name = name;
        Actions = actions;
        OnGui = onGui;
        GuiArgs = guiArgs;
    }
}
