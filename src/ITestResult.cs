/*
 * Read-only view of one test's outcome: state, message, timing and stack trace.
 */
using UnityTest;

public interface ITestResult
{
    TestResultState ResultState { get; }
    string Message { get; }
    bool Executed { get; }
    string Name { get; }
    string FullName { get; }
    bool IsSuccess { get; }
    double Duration { get; }
    string StackTrace { get; }
}
