// Stand-in for Unity's Google Play OBB downloader plug-in (global GooglePlayDownloader): not an Android device, so no expansion files.
public static class GooglePlayDownloader
{
	/// <summary>
	/// The expansion file version (only logged).
	/// </summary>
	public static int obb_version;

	public static bool RunningOnAndroid()
	{
		return false;
	}

	public static void InitKey()
	{
	}

	/// <summary>
	/// Null: there is no external storage.
	/// </summary>
	public static string GetExpansionFilePath()
	{
		return null;
	}

	/// <summary>
	/// Null: no main expansion file is present.
	/// </summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		return null;
	}

	public static void FetchOBB()
	{
	}
}
