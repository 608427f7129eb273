/// <summary>
/// A log destination: receives each formatted line with its level.
/// </summary>
public interface fxLogInterface
{
	void log(fxLogLevels log_level, string message);

	void Clear();
}
