using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Self-check values that config-driven commands (self_check*) send to the server, which compares
/// them with its own. Each value is computed from what it names: a file's bytes, the game's code,
/// the installer, the list of the game's classes. When the thing cannot be read here the value is
/// empty, so the server sees that nothing was checked.
/// </summary>
public static class SecUtils
{
	/// <summary>
	/// The value set by the last check_classes; empty until then.
	/// </summary>
	public static string classes_val = string.Empty;

	/// <summary>
	/// The MD5 (lowercase hex) of len bytes of the given file from offset start. The name is taken
	/// relative to Application.dataPath first, then as given. Empty when the file is missing or
	/// shorter than the range.
	/// </summary>
	public static string checkFile(string file, int start, int len)
	{
		try
		{
			string path = Path.Combine(Application.dataPath, file);
			if (!File.Exists(path))
			{
				path = file;
			}
			if (!File.Exists(path) || start < 0 || len < 0)
			{
				return string.Empty;
			}
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				if (stream.Length < (long)start + len)
				{
					return string.Empty;
				}
				byte[] data = new byte[len];
				stream.Seek(start, SeekOrigin.Begin);
				int read = 0;
				while (read < len)
				{
					int n = stream.Read(data, read, len - read);
					if (n <= 0)
					{
						return string.Empty;
					}
					read += n;
				}
				return CryptoUtils.GetMd5(data);
			}
		}
		catch (Exception ex)
		{
			fxLog.Error(ex);
			return string.Empty;
		}
	}

	/// <summary>
	/// MD5 of the salt followed by the MD5 of the game's code file, so a changed build gives a
	/// different value. Empty when the code file cannot be read.
	/// </summary>
	public static string detectChanges(string salt)
	{
		try
		{
			string location = typeof(SecUtils).Assembly.Location;
			if (string.IsNullOrEmpty(location) || !File.Exists(location))
			{
				return string.Empty;
			}
			return CryptoUtils.GetMd5FromString(salt + CryptoUtils.GetMd5(File.ReadAllBytes(location)));
		}
		catch (Exception ex)
		{
			fxLog.Error(ex);
			return string.Empty;
		}
	}

	/// <summary>
	/// MD5 of the salt followed by the name of the package that installed the app (Android's
	/// installer package). Empty where there is no installer to ask.
	/// </summary>
	public static string downloadedFrom(string salt)
	{
		string installer = GetInstallerName();
		if (string.IsNullOrEmpty(installer))
		{
			return string.Empty;
		}
		return CryptoUtils.GetMd5FromString(salt + installer);
	}

	/// <summary>
	/// Sets classes_val to the MD5 of the salt followed by the sorted full names of the game's
	/// classes, so an added or removed class changes the value.
	/// </summary>
	public static void check_classes(string salt)
	{
		try
		{
			List<string> names = new List<string>();
			foreach (Type type in typeof(SecUtils).Assembly.GetTypes())
			{
				names.Add(type.FullName);
			}
			names.Sort(StringComparer.Ordinal);
			classes_val = CryptoUtils.GetMd5FromString(salt + string.Join(",", names.ToArray()));
		}
		catch (Exception ex)
		{
			fxLog.Error(ex);
			classes_val = string.Empty;
		}
	}

	private static string GetInstallerName()
	{
		if (Application.platform != RuntimePlatform.Android)
		{
			return string.Empty;
		}
		try
		{
			using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
			using (AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager"))
			{
				string packageName = activity.Call<string>("getPackageName");
				return packageManager.Call<string>("getInstallerPackageName", packageName);
			}
		}
		catch (Exception ex)
		{
			fxLog.Error(ex);
			return string.Empty;
		}
	}
}
