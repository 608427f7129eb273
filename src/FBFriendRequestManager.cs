/*
 * Fetches a Graph API path page by page and collects each page's JSON dictionary into one list.
 * The public request coroutine drives the private fetch coroutine, yielding once per frame until
 * every page has arrived. It then passes the error text and the page list to the optional
 * callback. On the canvas platform the call goes through FB.API, and elsewhere through the Prime31
 * graph request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Facebook;
using Pathfinding.Serialization.JsonFx;
using Prime31;


#region data structure
/// <summary>
/// Payload fields that JsonFx maps to the short JSON keys t, u and ri.
/// </summary>
public class FBRequestData
{
	[JsonName("t")]
	public string type;
	[JsonName("u")]
	public string uid;
	[JsonName("ri")]
	public string replay_ident;
}
#endregion data structure

#region paginator
internal class FbPaginator
{
	private const string LOG_TAG = "FbPaginator";
	
	private string _request;
	private Dictionary<string, string> _request_params;
	
	private List<IDictionary> _response = new List<IDictionary>();
	private string _error = string.Empty;
	
	public FbPaginator(string request, Dictionary<string, string> request_params)
	{
		_request = request;
		_request_params = request_params;
	}
	
	public FbPaginator(string request) : this(request, new Dictionary<string, string>())
	{

	}
	
	/// <summary>
	/// Run this as a Unity coroutine. The callback gets an empty error string on success. Pages are
	/// appended to the instance's list, which is never cleared, so a second call adds to the
	/// earlier results.
	/// </summary>
	public IEnumerator request(System.Action<string, List<IDictionary>> cb=null)
	{
		fxLog.Debug(LOG_TAG, "Request: " + _request);
		var _reqpar = _request_params;
		var _res = fetch(_request, _reqpar);
		while(_res.MoveNext())
		{
			yield return null;
		}
		
		fxLog.Debug(LOG_TAG, "Response: " + _response.ToFxJson());
		
		if (cb != null)
		{
			cb(_error, _response);
		}
	}
	
	public List<IDictionary> response
	{
		get { return _response; }
	}
	
	public string Error
	{
		get { return _error; }
	}
	public bool Success
	{
		get { return string.IsNullOrEmpty(_error); }
	}
	
	/// <summary>
	/// Both SDK callbacks only set result or _error and then clear fetching, and the loop polls
	/// once per frame until that happens. A failed page leaves result null, which ends pagination
	/// but keeps the pages already fetched.
	/// </summary>
	private IEnumerator fetch(string request, Dictionary<string, string> param)
	{
		bool fetching = true;
		Dictionary<string, object> result = null;
		if (PlatformHelper.currentPlatform() == Platforms.canvas)
		{
			FB.API(request, HttpMethod.GET, delegate(FBResult res)
			{
				if (string.IsNullOrEmpty(res.Error))
				{
					result = JsonReader.Deserialize<Dictionary<string, object>>(res.Text);
				}
				else
				{
					_error = res.Error;
					fxLog.Error(LOG_TAG, res.Error);
				}
				fetching = false;
			}, param);
		}
		else
		{
			// The Prime31 call takes object values, so the string parameters are copied into a new
			// dictionary.
			var obj_dict = param.ToDictionary(item => item.Key, item => item.Value as object);
			P31Facebook.instance.graphRequest(request, HTTPVerb.GET, obj_dict, (error, fb_result) =>
			{
				if (string.IsNullOrEmpty(error))
				{
					result = fb_result as Dictionary<string, object>;
				}
				else
				{
					_error = error;
					fxLog.Error(LOG_TAG, error);
				}
				fetching = false;
			});
		}
		
		while(fetching)
		{
			yield return null;
		}
		
		if (result != null)
		{
			_response.Add(result);
			
			if (result.ContainsKey("paging"))
			{
				var paging = result["paging"] as Dictionary<string, object>;
				if (paging.ContainsKey("next"))
				{
					// The next link is an absolute URL. Stripping the host leaves a relative path
					// that still carries its query string, so the recursive call passes no extra
					// parameters.
					string next = paging["next"].ToString().Replace("https://graph.facebook.com", string.Empty);
					var _nextP = fetch(next, new Dictionary<string, string>());
					while(_nextP.MoveNext())
					{
						yield return null;
					}
				}
			}
		}
	}
}
#endregion paginator
