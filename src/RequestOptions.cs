/// <summary>
/// Per-request wait flags. By default the request waits asynchronously and invokes its response
/// callback.
/// </summary>
public class RequestOptions
{
	public bool syncWait;

	public bool skipWait;

	public bool doResponseCallback = true;

	public override string ToString()
	{
		return string.Format("[RequestOptions: doResponseCallback={0}, syncWait={1}, skipWait={2}]", doResponseCallback, syncWait, skipWait);
	}
}
