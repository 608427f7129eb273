/*
 * Static registry of named DiagnosticsWatcher stopwatches, shared across the process.
 */
using System.Collections
    .Generic;

public class Diagnostics
{
	static Dictionary<string, DiagnosticsWatcher> watchers = new Dictionary<string, DiagnosticsWatcher>();

	/// <summary>
	/// A duplicate name returns the existing watcher and ignores start.
	/// </summary>
	public static DiagnosticsWatcher CreateWatcher(string name, bool start = false)
	{
		if (watchers.ContainsKey(name))
			return watchers[name];

		var dw = new DiagnosticsWatcher(name);

		watchers.Add(name, dw);

		if (start)
			dw.Start();

		return dw;
	}

	/// <summary>
	/// Unknown names are ignored. A known watcher is stopped before it is removed.
	/// </summary>
	public static void DestroyWatcher(string name, bool log = false)
	{
		if (!watchers.ContainsKey(name))
			return;

		if (log)
			watchers[name].StopAndLog();
		else
			watchers[name].Stop();

		watchers.Remove(name);
	}

	public static DiagnosticsWatcher GetWatcher(string name)
	{
		if (!watchers.ContainsKey(name))
			return null;

		return watchers[name];
	}
}
