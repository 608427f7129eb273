/*
 * Hashing and hex helpers: GetMD5FromString hashes a string's UTF-8 bytes and renders the digest
 * through ToHexString, while HexToByteArray turns hex text back into bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

public static class StringUtils
{
	/// <summary>
	/// built-in MD5 storage
	/// </summary>
	private static MD5 _md5 = new MD5CryptoServiceProvider();

	public static string GetMD5FromString(string strToEncrypt)
	{
		// A null input yields null rather than a hash.
		if (strToEncrypt == null)
		{
			return null;
		}

		UTF8Encoding ue = new UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);

		// Convert the hash bytes to a string (base 16)
		string hashValue = hashBytes.ToHexString();
		return hashValue.PadLeft(32, '0');
	}

	public static byte[] HexToByteArray(this string hex)
	{
		// Each byte takes two characters, so an odd trailing character is never read; "0aF" gives
		// the single byte 0x0A.
		int numberChars = hex.Length / 2;
		byte[] bytes = new byte[numberChars];
		using (var sr = new StringReader(hex))
		{
			for (int i = 0; i < numberChars; i++)
			{
				bytes[i] = Convert.ToByte(new string(new char[2] { (char)sr.Read(), (char)sr.Read() }), 16);
			}
		}

		return bytes;
	}

	public static string ToHexString(this byte[] hashBytes)
	{
		string result = string.Empty;
		// A null array returns an empty string.
		if (hashBytes != null)
		{
			for (int i = 0; i < hashBytes.Length; i++)
			{
				// Base-16 Convert.ToString gives lowercase digits with no leading zero, so 10
				// becomes "a" and the padding makes it "0a".
				result += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
			}
		}
		return result;
	}
}
