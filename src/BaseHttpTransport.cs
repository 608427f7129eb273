/*
 * A coroutine builds the request's WWW and waits for it as the request options say, then marks the
 * wrapper done, hands it to the callback and disposes it.
 */
using System;
using System.Collections;

public class BaseHttpTransport
{
	protected IEnumerator send_request(HttpRequest request, Action<WWWwrapper> cb)
	{
		WWWwrapper www = request.make_www();
		www.SetIsDone(false);
		www.SetWaiting(true);
		if (!request.options.syncWait && !request.options.skipWait)
		{
			yield return www.GetWaitObj();
		}
		else if (!request.options.skipWait)
		{
			// With syncWait this spins inside the frame until upload progress reaches 1 or an
			// error is set.
			do
			{
			}
			while (www.GetWaitObj().uploadProgress < 1f && string.IsNullOrEmpty(www.GetWaitObj().error));
		}
		www.SetIsDone(true);
		www.SetWaiting(false);
		if (request.options.doResponseCallback)
		{
			cb(www);
			www.Dispose();
		}
	}
}
