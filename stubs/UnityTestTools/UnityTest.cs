// Stand-in for Unity Test Tools (UnityTest.TestResultState and the global IntegrationTest).
using UnityEngine;

namespace UnityTest
{
	public enum TestResultState : byte
	{
		Inconclusive = 0,
		NotRunnable = 1,
		Skipped = 2,
		Ignored = 3,
		Success = 4,
		Failure = 5,
		Error = 6,
		Cancelled = 7
	}
}

public static class IntegrationTest
{
	/// <summary>
	/// Reports the test on the given object as failed, in the log.
	/// </summary>
	public static void Fail(GameObject go)
	{
		Debug.Log("IntegrationTest Fail (" + (go != null ? go.name : "null") + ")");
	}
}
