/*
 * Sends a request without encryption and passes the response's error and text to the callback.
 */
using System;

public class PlainHttpTransport : BaseHttpTransport, IHttpTransport
{
	public void sendRest(HttpRequest request, Action<string, string> cb)
	{
		new Job(send_request(request, delegate(WWWwrapper www)
		{
			cb(www.error, www.text);
		}), true);
	}
}
