using System;
using UnityEngine;

/// <summary>
/// The Android keyboard used by MobileKeyboard when Unity's own keyboard is not chosen. It keeps
/// one keyboard open at a time and reports its text and state; GetCurrentIME names the device's
/// current input method for statistics.
/// </summary>
public static class AndroidKeyboard
{
	private static TouchScreenKeyboard _keyboard;

	public static void Open(string text)
	{
		_keyboard = TouchScreenKeyboard.Open(text);
	}

	/// <summary>
	/// True once a keyboard was opened, so its text can be read.
	/// </summary>
	public static bool IsTextSet
	{
		get { return _keyboard != null; }
	}

	public static string Text
	{
		get { return _keyboard != null ? _keyboard.text : string.Empty; }
		set
		{
			if (_keyboard != null)
			{
				_keyboard.text = value;
			}
		}
	}

	public static bool Active
	{
		get { return _keyboard != null && _keyboard.active; }
		set
		{
			if (_keyboard != null)
			{
				_keyboard.active = value;
			}
		}
	}

	public static bool IsDone
	{
		get { return _keyboard != null && _keyboard.done; }
	}

	public static bool IsCanceled
	{
		get { return _keyboard != null && _keyboard.wasCanceled; }
	}

	public static bool IsVisible
	{
		get { return TouchScreenKeyboard.visible; }
	}

	/// <summary>
	/// The id of the current input method (Android's Settings.Secure "default_input_method"), or
	/// an empty string where there is none to ask.
	/// </summary>
	public static string GetCurrentIME()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return string.Empty;
		}
		try
		{
			using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
			using (AndroidJavaObject resolver = activity.Call<AndroidJavaObject>("getContentResolver"))
			using (AndroidJavaClass secure = new AndroidJavaClass("android.provider.Settings$Secure"))
			{
				string ime = secure.CallStatic<string>("getString", resolver, "default_input_method");
				return ime ?? string.Empty;
			}
		}
		catch (Exception ex)
		{
			fxLog.Error(ex);
			return string.Empty;
		}
	}
}
