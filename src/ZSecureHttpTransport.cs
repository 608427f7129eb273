/*
 * Once the protocol cipher is ready, gzip-compresses and then encrypts the request body, and
 * reverses both steps on the response. With syncWait both compression steps run inline; otherwise
 * they run through GZipHelper's frame-by-frame jobs. Errors and replies that cannot be decrypted
 * reach the callback as its first argument, with null as the second.
 */
using System;
using System.Collections.Generic;
using Ionic.Zlib;
using UnityEngine;

public class ZSecureHttpTransport : BaseHttpTransport, IHttpTransport
{
	private void makeRequest(HttpRequest request, Action<string, string> cb)
	{
		if (request.options != null && request.options.syncWait)
		{
			makeSyncCompressionRequest(request, cb);
		}
		else
		{
			makeAsyncCompressionRequest(request, cb);
		}
	}

	private void makeSyncCompressionRequest(HttpRequest request, Action<string, string> cb)
	{
		byte[] compressed = GZipStream.CompressBuffer(request.post_data);
		encryptRequestSendItAndGetResponse(compressed, request, cb);
	}

	private void makeAsyncCompressionRequest(HttpRequest request, Action<string, string> cb)
	{
		MonoSingleton<GZipHelper>.get.Compress(request.post_data, delegate(byte[] compressed)
		{
			encryptRequestSendItAndGetResponse(compressed, request, cb);
		});
	}

	private bool Is503ErrorFoundInHeaders(WWWwrapper wrapper)
	{
		// Returns true when any response header value contains the text 503 anywhere, not only as
		// a status code.
		WWW waitObj = wrapper.GetWaitObj();
		if (waitObj == null || waitObj.responseHeaders == null)
		{
			return false;
		}
		foreach (KeyValuePair<string, string> responseHeader in waitObj.responseHeaders)
		{
			if (!string.IsNullOrEmpty(responseHeader.Value) && responseHeader.Value.IndexOf("503") != -1)
			{
				return true;
			}
		}
		return false;
	}

	private void encryptRequestSendItAndGetResponse(byte[] compressed, HttpRequest request, Action<string, string> cb)
	{
		try
		{
			request.setContentType(HttpRequest.MIME_OCTET_STREAM);
			MonoSingleton<ProtocolCipher>.get.Encrypt(compressed, delegate(byte[] cipherText)
			{
				request.post_data = cipherText;
				new Job(send_request(request, delegate(WWWwrapper www)
				{
					if (!string.IsNullOrEmpty(www.error))
					{
						fxLog.Debug(this, "Error: " + www.error);
						// If a 503 appears in the headers, a fixed marker string replaces the WWW
						// error.
						string obj = (!Is503ErrorFoundInHeaders(www)) ? www.error : "503_error_from_www_headers";
						cb(obj, null);
					}
					else
					{
						MonoSingleton<ProtocolCipher>.get.Decrypt(www.bytes, delegate(byte[] data)
						{
							// Null decrypted data means the reply could not be decrypted; the raw
							// response text, if there is any, is passed as the error.
							if (data == null)
							{
								if (string.IsNullOrEmpty(www.text))
								{
									cb("Response decription error!", null);
								}
								else
								{
									cb(www.text, null);
								}
							}
							else if (request.options != null && request.options.syncWait)
							{
								cb(null, GZipStream.UncompressString(data));
							}
							else
							{
								MonoSingleton<GZipHelper>.get.Decompress(data, cb);
							}
						});
					}
				}), true);
			});
		}
		catch (Exception ex)
		{
			// An exception caught here is only logged, and cb is not called for it.
			fxLog.Error(ex);
		}
	}

	public void sendRest(HttpRequest request, Action<string, string> cb)
	{
		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(delegate
		{
			makeRequest(request, cb);
		});
	}
}
