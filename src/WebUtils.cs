/*
 * Static helpers for query strings and external images: parse_query splits and unescapes key/value
 * pairs, parseURL and parseSrcValue feed it the text after a single '?', toQueryString builds the
 * reverse, and fetchImageAtUrl downloads a png or jpeg URL approved by
 * check_supported_external_image into a texture.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class WebUtils : MonoBehaviour
{
	public WebUtils()
	{

	}


	public static Dictionary<string, string> parse_query(string queryString)
	{
		var pairs = new Dictionary<string, string>();
		var rawPairs = queryString.Split('&');
		foreach (var pair in rawPairs)
		{
			var kv = pair.Split('=');
			// Pairs without exactly one '=' are dropped, so "a=b=c" and a bare "flag" add nothing.
			if (kv.Length == 2)
			{
                // Trimming '?' lets a query be passed in with its leading question mark.
                var valid_var_name = kv[0].Trim(new char[]{'?', ' '});
                var valid_var_value = kv[1].Trim();

                // A duplicate key keeps the last value given for it.
                pairs[valid_var_name] = WWW.UnEscapeURL(valid_var_value);
			}
		}
		
		return pairs;
	}

    public static Dictionary<string, string> parseSrcValue()
    {
        if(!String.IsNullOrEmpty(Application.srcValue))
        {
            fxLog.Debug("WebUtils -> parseSrcValue", "Application.srcValue: " + Application.srcValue);
            return parseURL(Application.srcValue);
        }
        else
        {
            return new Dictionary<string, string>();
        }
    }

	public static Dictionary<string, string> parseURL(string url)
	{
		var fragments = url.Split('?');
		// A URL without exactly one '?' yields no parameters: "x?a=1?b=2" splits into three parts
		// and returns an empty dictionary.
		if(fragments.Length == 2)
		{
			return parse_query(fragments[1]);
		}
		else
		{
			return new Dictionary<string, string>();
		}
	}

	public static string toQueryString(Dictionary<string, string> query)
	{
		var pairs = new List<string>();
		foreach(var kv in query)
		{
            pairs.Add( WWW.EscapeURL(kv.Key) + "=" + WWW.EscapeURL(kv.Value) );
		}
		return String.Join("&", pairs.ToArray());
	}

	public static bool check_supported_external_image(string url)
	{
		if(String.IsNullOrEmpty(url)) return false;

		// The extension must end the string or be followed by & or ?, and matching is
		// case-sensitive: "a.png?s=1" passes, "a.PNG" and "a.png.zip" fail.
		Match res = Regex.Match(url, @"(\.png|\.jpg|\.jpeg)($|&|\?)");
		return (res.Success);
	}

	public static void OpenUrl(string url)
	{
		Application.OpenURL(url);
	}

	public static IEnumerator fetchImageAtUrl(string url, Action<Texture2D> completionHandler)
	{
		if(!check_supported_external_image(url))
		{
			fxLog.Error("WebUtils -> fetchImageAtUrl", "External image must be png or jpeg!");
			completionHandler(null);
			yield break;
		}

		fxLog.Debug("WebUtils -> fetchImageAtUrl", "Downloading image for url: " + url);
		WWW www = new WWW(url);
		yield return www;

		Texture2D texture = null;

		if (www.error != null)
		{
			fxLog.Debug("WebUtils -> fetchImageAtUrl", "Error attempting to load profile image: " + www.error);
		}
		else
		{
			fxLog.Debug("WebUtils -> fetchImageAtUrl", "Done loading image for url: " + url);
			
			// LoadImageIntoTexture resizes the 1x1 placeholder to the image's size.
			texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			www.LoadImageIntoTexture(texture);
		}

		// The WWW is disposed after both success and error, before the callback runs.
		www.Dispose();

		completionHandler(texture);
	}
}
