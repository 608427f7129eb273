using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Hashing, URL-safe base64 and AES (CBC, PKCS7) with the key and IV given by the caller.
/// </summary>
public static class CryptoUtils
{
	/// <summary>
	/// The MD5 of the string's UTF-8 bytes as 32 lowercase hex digits.
	/// </summary>
	public static string GetMd5FromString(string str)
	{
		return GetMd5(Encoding.UTF8.GetBytes(str));
	}

	/// <summary>
	/// The MD5 of the bytes as 32 lowercase hex digits.
	/// </summary>
	public static string GetMd5(byte[] data)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(data);
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < hash.Length; i++)
			{
				sb.Append(hash[i].ToString("x2"));
			}
			return sb.ToString();
		}
	}

	/// <summary>
	/// Standard base64 to the URL-safe alphabet: '+' becomes '-', '/' becomes '_' and the '='
	/// padding is dropped.
	/// </summary>
	public static string ConvertBase64ToUrlFriendly(string base64)
	{
		return base64.Replace('+', '-').Replace('/', '_').TrimEnd('=');
	}

	/// <summary>
	/// URL-safe base64 back to standard base64, with the '=' padding restored.
	/// </summary>
	public static string ConvertBase64FromUrlFriendly(string urlFriendly)
	{
		string base64 = urlFriendly.Replace('-', '+').Replace('_', '/');
		switch (base64.Length % 4)
		{
		case 2:
			base64 += "==";
			break;
		case 3:
			base64 += "=";
			break;
		}
		return base64;
	}

	/// <summary>
	/// Decodes standard base64, or returns null when the text is not valid base64.
	/// </summary>
	public static byte[] ConvertFromBase64Safely(string base64)
	{
		if (base64 == null)
		{
			return null;
		}
		try
		{
			return Convert.FromBase64String(base64);
		}
		catch (FormatException)
		{
			return null;
		}
	}

	public static byte[] EncryptStringToBytes_Aes(string plainText, byte[] key, byte[] iv)
	{
		if (plainText == null)
		{
			throw new ArgumentNullException("plainText");
		}
		return EncryptBytesToBytes_Aes(Encoding.UTF8.GetBytes(plainText), key, iv);
	}

	public static byte[] EncryptBytesToBytes_Aes(byte[] plain, byte[] key, byte[] iv)
	{
		CheckArguments(plain, key, iv);
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			aes.IV = iv;
			using (ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV))
			using (MemoryStream msEncrypt = new MemoryStream())
			{
				using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
				{
					csEncrypt.Write(plain, 0, plain.Length);
				}
				return msEncrypt.ToArray();
			}
		}
	}

	public static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
	{
		return Encoding.UTF8.GetString(DecryptBytesFromBytes_Aes(cipherText, key, iv));
	}

	public static byte[] DecryptBytesFromBytes_Aes(byte[] cipherText, byte[] key, byte[] iv)
	{
		CheckArguments(cipherText, key, iv);
		using (Aes aes = Aes.Create())
		{
			aes.Key = key;
			aes.IV = iv;
			using (ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV))
			using (MemoryStream msDecrypt = new MemoryStream(cipherText))
			using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
			using (MemoryStream plain = new MemoryStream())
			{
				csDecrypt.CopyTo(plain);
				return plain.ToArray();
			}
		}
	}

	private static void CheckArguments(byte[] data, byte[] key, byte[] iv)
	{
		if (data == null || data.Length <= 0)
		{
			throw new ArgumentNullException("data");
		}
		if (key == null || key.Length <= 0)
		{
			throw new ArgumentNullException("key");
		}
		if (iv == null || iv.Length <= 0)
		{
			throw new ArgumentNullException("iv");
		}
	}
}
