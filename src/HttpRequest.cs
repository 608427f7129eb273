/*
 * Describes one HTTP request: its method, URI, options, body and header table. It turns itself
 * into a sent WWW request through NetworkManager.
 */
using System;
using System.Collections;
using UnityEngine;

public class HttpRequest
{
	public static string MIME_JSON = "application/json";

	public static string MIME_OCTET_STREAM = "application/octet-stream";

	/// <summary>
	/// This header table is passed as it is with non-GET requests. setContentType replaces an
	/// existing Content-Type instead of adding a second one.
	/// </summary>
	private Hashtable _headers = new Hashtable();

	public Hashtable headers
	{
		get
		{
			return _headers;
		}
	}

	public byte[] post_data { get; set; }

	public RequestType type { get; private set; }

	public Uri uri { get; private set; }

	public RequestOptions options { get; private set; }

	public HttpRequest(RequestType type, Uri uri, RequestOptions options = null)
	{
		this.type = type;
		this.uri = uri;
		this.options = options;
		// A null options argument becomes the default RequestOptions, so options is never null
		// after construction.
		if (this.options == null)
		{
			this.options = new RequestOptions();
		}
	}

	private void build()
	{
		if (post_data != null)
		{
			if (_headers.ContainsKey("Content-Length"))
			{
				fxLog.Warn(this, "Request already contains Content-Length header. Updating. This is probably not what you intended!");
				_headers["Content-Length"] = post_data.Length;
			}
			else
			{
				_headers.Add("Content-Length", post_data.Length);
			}
		}
	}

	public WWWwrapper make_www()
	{
		WWWwrapper result = null;
		// A GET sends only the URI. Every other type sends post_data and the headers table, so a
		// GET request carries no body or headers.
		if (type == RequestType.GET)
		{
			result = NetworkManager.Instance().Send(uri.ToString());
		}
		else
		{
			result = NetworkManager.Instance().Send(uri.ToString(), post_data, headers);
		}
		return result;
	}

	public void setContentType(string mime_type)
	{
		if (_headers.ContainsKey("Content-Type"))
		{
			_headers["Content-Type"] = mime_type;
		}
		else
		{
			_headers.Add("Content-Type", mime_type);
		}
	}

	public override string ToString()
	{
		return string.Format("[HttpRequest: type={0}, uri={1}, headers={2}, post_data length={3}, options={4}", Enum.GetName(typeof(RequestType), type), uri.ToString(), LogUtils.ToPrettyString(_headers), (post_data != null) ? post_data.Length : 0, options);
	}
}
