/*
 * Logs into memory, keeping messages per level in arrival order for reading through Log; Clear
 * drops every level.
 */
using UnityEngine;
using System.Collections.Generic;

public class fxGUILogger : fxLogInterface
{
	Dictionary<fxLogLevels, List<string>> _log = new Dictionary<fxLogLevels, List<string>>();
	public Dictionary<fxLogLevels, List<string>> Log { get { return _log; } }
	
	public void log(fxLogLevels log_level, string message)		
	{
		// The list for a level is created on its first message.
		if (!_log.ContainsKey(log_level))
			_log.Add(log_level, new List<string>());
		
		_log[log_level].Add(message);
	}
	
	public void Clear()
	{
		_log.Clear ();
	}
}
