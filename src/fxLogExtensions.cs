/// <summary>
/// fxLog from any object, with the object as the context: this.Warn("...").
/// </summary>
public static class fxLogExtensions
{
	public static void Warn(this object context, string message)
	{
		fxLog.Warn(context, message);
	}

	public static void Error(this object context, string message)
	{
		fxLog.Error(context, message);
	}

	public static void Internal(this object context, string message)
	{
		fxLog.Internal(context, message);
	}
}
