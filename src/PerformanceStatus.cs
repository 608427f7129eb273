/// <summary>
/// Levels used as array indexes; a higher value means lower quality.
/// </summary>
public class PerformanceStatus
{
	public const int Low    = 2;
	public const int Medium = 1;
	public const int High   = 0;
}
