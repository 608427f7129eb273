using UnityEngine;

/// <summary>
/// The game's name for the platform it runs on, from Application.platform.
/// </summary>
public static class PlatformHelper
{
	/// <summary>
	/// Android, iOS, the web player (the Facebook canvas), Windows Phone 8 and the editors; any other
	/// platform is NONE.
	/// </summary>
	public static Platforms currentPlatform()
	{
		switch (Application.platform)
		{
			case RuntimePlatform.Android:
				return Platforms.android;
			case RuntimePlatform.IPhonePlayer:
				return Platforms.iphone;
			case RuntimePlatform.WindowsWebPlayer:
				return Platforms.canvas;
			case RuntimePlatform.WP8Player:
				return Platforms.win8;
			case RuntimePlatform.WindowsEditor:
			case RuntimePlatform.OSXEditor:
				return Platforms.editor;
			default:
				return Platforms.NONE;
		}
	}

	/// <summary>
	/// Phones and tablets: Android, iOS and Windows Phone 8.
	/// </summary>
	public static bool IsMobilePlatform
	{
		get
		{
			return Application.platform == RuntimePlatform.Android
				|| Application.platform == RuntimePlatform.IPhonePlayer
				|| Application.platform == RuntimePlatform.WP8Player;
		}
	}

	/// <summary>
	/// Any Windows platform: Windows Phone 8, the Windows player, web player and editor.
	/// </summary>
	public static bool IsWindowsPlatform
	{
		get
		{
			return Application.platform == RuntimePlatform.WP8Player
				|| Application.platform == RuntimePlatform.WindowsPlayer
				|| Application.platform == RuntimePlatform.WindowsWebPlayer
				|| Application.platform == RuntimePlatform.WindowsEditor;
		}
	}
}
