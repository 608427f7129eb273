/// <summary>
/// Bundles a system request with flags for waiting on its response or skipping it.
/// </summary>
public class SendParams
{
	public SyncData.SystemRequest request;

	public bool waitForResponse;

	public bool skipResponse;
}
