// Stand-in for the Facebook SDK for Unity (6.x API): signed out; FB.API answers through its callback with an error result.
using System;
using System.Collections.Generic;

namespace Facebook
{
	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}
}

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
	private readonly string text;
	private readonly string error;

	public FBResult(string text, string error = null)
	{
		this.text = text;
		this.error = error;
	}

	public string Text
	{
		get { return text; }
	}

	public string Error
	{
		get { return error; }
	}
}

public static class FB
{
	private const string NotLoggedInError = "Facebook: not logged in";

	public static string AppId
	{
		get { return string.Empty; }
	}

	public static string UserId
	{
		get { return string.Empty; }
	}

	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static DateTime AccessTokenExpiresAt
	{
		get { return DateTime.MinValue; }
	}

	/// <summary>
	/// No one is signed in, so every Graph API call answers at once with an error result.
	/// </summary>
	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		if (callback != null)
		{
			callback(new FBResult(string.Empty, NotLoggedInError));
		}
	}
}
