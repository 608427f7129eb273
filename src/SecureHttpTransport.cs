/*
 * Once the protocol cipher is ready, encrypts the request body, sends it as octet-stream and
 * decrypts the response into text. A transport error reaches the callback as the first argument,
 * without any decryption.
 */
using System;
using UnityEngine;

public class SecureHttpTransport : BaseHttpTransport, IHttpTransport
{
	private void makeRequest(HttpRequest request, Action<string, string> cb)
	{
		request.setContentType(HttpRequest.MIME_OCTET_STREAM);
		MonoSingleton<ProtocolCipher>.get.Encrypt(request.post_data, delegate(byte[] cipherText)
		{
			// The body is replaced with ciphertext only inside this callback, so sending starts
			// only after encryption has finished.
			request.post_data = cipherText;
			new Job(send_request(request, delegate(WWWwrapper www)
			{
				if (!string.IsNullOrEmpty(www.error))
				{
					fxLog.Debug(this, "Error: " + www.error);
					cb(www.error, null);
				}
				else
				{
					MonoSingleton<ProtocolCipher>.get.Decrypt(www.bytes, delegate(string plaintext)
					{
						cb(null, plaintext);
					});
				}
			}), true);
		});
	}

	public void sendRest(HttpRequest request, Action<string, string> cb)
	{
		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(delegate
		{
			makeRequest(request, cb);
		});
	}
}
