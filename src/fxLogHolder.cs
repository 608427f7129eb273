using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the latest log lines in memory, with the build they come from, for the support e-mail.
/// </summary>
public static class fxLogHolder
{
	const int MAX_LINES = 1000;

	public static string BuildVersion = string.Empty;
	public static int BuildVersionNumber;

	static readonly Queue<string> _lines = new Queue<string>();

	/// <summary>
	/// Keeps one line, stamped with the local time; the oldest lines are dropped past MAX_LINES.
	/// </summary>
	public static void Add(string line)
	{
		lock (_lines)
		{
			_lines.Enqueue(DateTime.Now.ToString("HH:mm:ss.fff") + " " + line);
			while (_lines.Count > MAX_LINES)
			{
				_lines.Dequeue();
			}
		}
	}

	/// <summary>
	/// The build line, then the kept lines, oldest first.
	/// </summary>
	public static IEnumerable<string> Logs()
	{
		List<string> result = new List<string>();
		result.Add(string.Format("Build: {0} ({1})", BuildVersion, BuildVersionNumber));
		lock (_lines)
		{
			result.AddRange(_lines);
		}
		return result;
	}
}
