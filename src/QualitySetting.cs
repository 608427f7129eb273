/// <summary>
/// Quality levels as PerformanceMonitor's status values (PerformanceStatus).
/// </summary>
public static class QualitySetting
{
	public const int medium = PerformanceStatus.Medium;
}
