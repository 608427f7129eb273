using System;

/// <summary>
/// Builds the text of a log line.
/// </summary>
public static class fxLogProvider
{
	/// <summary>
	/// When set, every line also carries the managed memory in use.
	/// </summary>
	public static bool SHOW_MEMORY_USAGE = false;

	/// <summary>
	/// "[Level] Context: message", where the context is a string tag as given, or the type name of the object
	/// that logs.
	/// </summary>
	public static string Format(fxLogLevels level, object context, string message)
	{
		string tag;
		if (context == null)
		{
			tag = string.Empty;
		}
		else if (context is string)
		{
			tag = (string)context;
		}
		else
		{
			tag = context.GetType().Name;
		}

		string line = "[" + level + "] " + (tag.Length > 0 ? tag + ": " : string.Empty) + message;
		if (SHOW_MEMORY_USAGE)
		{
			line += string.Format(" [mem {0:F1} MB]", GC.GetTotalMemory(false) / (1024f * 1024f));
		}
		return line;
	}
}
