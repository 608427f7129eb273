/*
 * Wraps a Stopwatch under a name, and ToString reports the elapsed milliseconds. The internal
 * constructor keeps creation inside the assembly, as Diagnostics does it.
 */
using System.Diagnostics;

public class DiagnosticsWatcher
{
	private Stopwatch stopwatch;

	internal DiagnosticsWatcher(string name)
	{
		Name = name;
		stopwatch = new Stopwatch();
	}

	public string Name
	{
		get;
		private set;
	}

	public void Start()
	{
		stopwatch.Start();
	}

	public void Stop()
	{
		stopwatch.Stop();
	}

	public void Log()
	{
	}

	public void StopAndLog()
	{
		stopwatch.Stop();
	}

	public override string ToString()
	{
		return string.Format("Watcher \"{0}\", elapsed {1} ms", Name, stopwatch.ElapsedMilliseconds);
	}
}
