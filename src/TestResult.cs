/// <summary>
/// What one call of a test action reports: whether the action has finished, and the value the
/// runner then compares with the action's expected value.
/// </summary>
public class TestResult
{
    public bool completed;
    public object value;

    public TestResult(bool completed, object value)
    {
        this.completed = completed;
        this.value = value;
    }
}
