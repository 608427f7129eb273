/// <summary>
/// Helpers for Job fields that may be null.
/// </summary>
public static class JobHelper
{
	/// <summary>
	/// Kills the job if there is one and it is running; a null job is ignored.
	/// </summary>
	public static void kill_job(Job job)
	{
		if (job != null && job.running)
		{
			job.kill();
		}
	}
}
