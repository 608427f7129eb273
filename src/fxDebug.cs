/// <summary>
/// Unity-style names for fxLog.
/// </summary>
public static class fxDebug
{
	public static void LogWarning(object context, string message)
	{
		fxLog.Warn(context, message);
	}
}
