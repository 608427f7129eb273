/// <summary>
/// Log levels, from the most detailed to the most severe.
/// </summary>
public enum fxLogLevels
{
	Internal,
	Debug,
	Info,
	Warn,
	Error,
	Fatal
}
