/// <summary>
/// One step of a test. The runner waits Delay seconds, then calls Action with Args every frame
/// until it reports completed, and checks the reported value against Expected.
/// </summary>
public class TestAction
{
    public delegate TestResult ActionDelegate(params object[] args);

    /// <summary>
    /// True when the actual value matches the expected one.
    /// </summary>
    public delegate bool Comparer(object actual, object expected);

    public string Name;
    /// <summary>
    /// Seconds to wait before the first call.
    /// </summary>
    public float Delay;
    /// <summary>
    /// Seconds the action may take before it fails; 0 means no limit.
    /// </summary>
    public float Timeout;
    public ActionDelegate Action;
    /// <summary>
    /// Null means the value is not checked.
    /// </summary>
    public object Expected;
    /// <summary>
    /// Null means Equals.
    /// </summary>
    public Comparer Cmp;
    public object[] Args;

    public TestAction(string name, float delay, float timeout, ActionDelegate action, object expected = null, Comparer cmp = null, params object[] args)
    {
        Name = name;
        Delay = delay;
        Timeout = timeout;
        Action = action;
        Expected = expected;
        Cmp = cmp;
        Args = args;
    }
}
