using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A set of tests the Tester runs. InitTestsRoutine fills Tests (run in the order added) and sets
/// Initialized; LoadConfig asks the Tester to load the game config first.
/// </summary>
public abstract class TestsPackBase
{
    protected Tester _tester;

    public Dictionary<string, TestBase> Tests = new Dictionary<string, TestBase>();
    public bool Initialized;
    public bool LoadConfig;

    public TestsPackBase(Tester tester)
    {
        _tester = tester;
    }

    public abstract IEnumerator InitTestsRoutine();
}
