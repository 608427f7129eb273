using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's logger: fxLog.Debug(this, "...") or fxLog.Debug("Tag", "..."). Every line is kept by fxLogHolder
/// and passed to the loggers; the console logger writes it through UnityEngine.Debug (Warn as a warning, Error
/// and Fatal as errors), from the Debug level up, or from Internal up after addConsoleLoggers().
/// </summary>
public static class fxLog
{
	static readonly ConsoleLogger _console = new ConsoleLogger();
	static readonly List<fxLogInterface> _loggers = new List<fxLogInterface> { _console };

	// Set while a line of ours is being written: GlobalLogHandler, which sees every Unity log, then does not
	// keep it a second time, and a line logged meanwhile is not written again.
	[ThreadStatic]
	static bool _writing;

	public static void Internal(object context, string message)
	{
		Write(fxLogLevels.Internal, context, message);
	}

	public static void Debug(object context, string message)
	{
		Write(fxLogLevels.Debug, context, message);
	}

	public static void Info(object context, string message)
	{
		Write(fxLogLevels.Info, context, message);
	}

	public static void Warn(object context, string message)
	{
		Write(fxLogLevels.Warn, context, message);
	}

	public static void Error(object context, string message)
	{
		Write(fxLogLevels.Error, context, message);
	}

	public static void Error(Exception exception)
	{
		Write(fxLogLevels.Error, "Exception", exception == null ? "null" : exception.ToString());
	}

	public static void Fatal(object context, string message)
	{
		Write(fxLogLevels.Fatal, context, message);
	}

	/// <summary>
	/// Sends every level to the console, Internal included.
	/// </summary>
	public static void addConsoleLoggers()
	{
		_console.minLevel = fxLogLevels.Internal;
	}

	/// <summary>
	/// Unity's log callback (App registers it): keeps the lines logged past fxLog, such as Debug.Log calls and
	/// uncaught exceptions, with their stack trace for errors. It only stores; it never logs, so it cannot
	/// call itself again.
	/// </summary>
	public static void GlobalLogHandler(string log, string stackTrace, LogType type)
	{
		if (_writing)
		{
			return;
		}

		string line = "[Unity " + type + "] " + log;
		if ((type == LogType.Error || type == LogType.Exception || type == LogType.Assert) && !string.IsNullOrEmpty(stackTrace))
		{
			line += "\n" + stackTrace;
		}
		fxLogHolder.Add(line);
	}

	static void Write(fxLogLevels level, object context, string message)
	{
		string line = fxLogProvider.Format(level, context, message);
		fxLogHolder.Add(line);

		// A line logged from inside a logger or the log callback is kept but not written again, so that a
		// log raised while writing cannot loop.
		if (_writing)
		{
			return;
		}

		_writing = true;
		try
		{
			lock (_loggers)
			{
				foreach (fxLogInterface logger in _loggers)
				{
					logger.log(level, line);
				}
			}
		}
		finally
		{
			_writing = false;
		}
	}

	/// <summary>
	/// Writes lines at or above minLevel to Unity's console.
	/// </summary>
	class ConsoleLogger : fxLogInterface
	{
		public fxLogLevels minLevel = fxLogLevels.Debug;

		public void log(fxLogLevels log_level, string message)
		{
			if (log_level < minLevel)
			{
				return;
			}

			switch (log_level)
			{
				case fxLogLevels.Warn:
					UnityEngine.Debug.LogWarning(message);
					break;
				case fxLogLevels.Error:
				case fxLogLevels.Fatal:
					UnityEngine.Debug.LogError(message);
					break;
				default:
					UnityEngine.Debug.Log(message);
					break;
			}
		}

		public void Clear()
		{
		}
	}
}
