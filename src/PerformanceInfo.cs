/// <summary>
/// Level-of-detail names for PerformanceMonitor's status values (PerformanceStatus).
/// </summary>
public class PerformanceInfo
{
	public enum Status
	{
		Normal = PerformanceStatus.High,
		MediumLOD = PerformanceStatus.Medium,
		LowLOD = PerformanceStatus.Low
	}
}
