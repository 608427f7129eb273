using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's access to PlayerPrefs. The *Encrypted pair keeps a value AES-encrypted (CryptoUtils) as Base64.
/// </summary>
public static class PlayerPrefsManager
{
	static byte[] _key;
	static byte[] _iv;

	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}

	public static string GetString(string key)
	{
		return PlayerPrefs.GetString(key);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static int GetInt(string key)
	{
		return PlayerPrefs.GetInt(key);
	}

	/// <summary>
	/// The stored int, or null when the key is not set.
	/// </summary>
	public static int? GetIntValue(string key)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			return null;
		}
		return PlayerPrefs.GetInt(key);
	}

	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	/// <summary>
	/// Stores value encrypted, then calls cb. An empty value is stored as it is.
	/// </summary>
	public static void SetStringEncrypted(string key, string value, Action cb)
	{
		if (string.IsNullOrEmpty(value))
		{
			PlayerPrefs.SetString(key, string.Empty);
		}
		else
		{
			byte[] ciphertext = CryptoUtils.EncryptStringToBytes_Aes(value, Key, IV);
			PlayerPrefs.SetString(key, Convert.ToBase64String(ciphertext));
		}

		if (cb != null)
		{
			cb();
		}
	}

	/// <summary>
	/// Gives cb the decrypted value: an empty string when the key is unset or empty, null when the stored
	/// value cannot be decrypted (it was written on another device or altered).
	/// </summary>
	public static void GetStringEncrypted(string key, Action<string> cb)
	{
		string stored = PlayerPrefs.GetString(key);
		string value = stored;

		if (!string.IsNullOrEmpty(stored))
		{
			try
			{
				value = CryptoUtils.DecryptStringFromBytes_Aes(Convert.FromBase64String(stored), Key, IV);
			}
			catch (Exception e)
			{
				fxLog.Warn("PlayerPrefsManager", "Can't decrypt the value of " + key + ": " + e.Message);
				value = null;
			}
		}

		cb(value);
	}

	// The game has no key of its own for local preferences, and the protocol key must not serve here, so the
	// AES key and IV are derived from the device id: the values stay readable on this device only.
	static byte[] Key
	{
		get
		{
			if (_key == null)
			{
				using (SHA256 sha = SHA256.Create())
				{
					_key = sha.ComputeHash(Encoding.UTF8.GetBytes("prefs-key:" + SystemInfo.deviceUniqueIdentifier));
				}
			}
			return _key;
		}
	}

	static byte[] IV
	{
		get
		{
			if (_iv == null)
			{
				using (MD5 md5 = MD5.Create())
				{
					_iv = md5.ComputeHash(Encoding.UTF8.GetBytes("prefs-iv:" + SystemInfo.deviceUniqueIdentifier));
				}
			}
			return _iv;
		}
	}
}
