/*
 * Stores strings or bytes as encrypted files and reads them back. Saving and loading both wait
 * until the protocol cipher is ready, then encrypt before writing or decrypt after reading, and
 * report the outcome through callbacks. A missing or empty file reaches the load callback as null.
 * Files are marked hidden only on iOS and Android.
 */
using System;
using System.IO;
using UnityEngine;

public static class EncryptedFile
{
	public static void SaveDataInHiddenFile(string path, byte[] data)
	{
		try
		{
			using (FileStream fileStream = File.Open(path, FileMode.Create))
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(fileStream))
				{
					binaryWriter.Write(data);
				}
			}
			
			if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
			{
				File.SetAttributes(path, File.GetAttributes(path) | FileAttributes.Hidden);
			}
		}
		catch (IOException)
		{
			// An IOException is treated as a full disk and swallowed, so the save callback still
			// runs afterwards.
			fxLog.Warn("EncryptedFile -> SaveDataInHiddenFile", "Disk full");
			MonoSingleton<StatUtils>.get.sendDiskFull();
		}
	}
	
	private static void SaveEncryptedData(string path, string data, Action cb)
	{
		MonoSingleton<ProtocolCipher>.get.Encrypt(data, delegate(byte[] ciphertext)
		{
			SaveDataInHiddenFile(path, ciphertext);
			cb();
		});
	}
	
	private static void LoadEncryptedData(string path, Action<string> cb)
	{
		using (FileStream file = File.OpenRead(path))
		{
			using (BinaryReader reader = new BinaryReader(file))
			{
				var ciphertext = reader.ReadAllBytes();
				
				// An empty file skips decryption and gives the callback null, the same result as a
				// missing file.
				if (ciphertext.Length > 0)
				{
					MonoSingleton<ProtocolCipher>.get.Decrypt(ciphertext, delegate(string resp)
					{
						file.Close();
						file.Dispose();
						cb(resp);
					});
				}
				else
				{
					fxLog.Error("EncryptedFile -> LoadEncryptedData", "File at path: " + path + " is 0 in length!");
					cb(null);
				}
			}
		}
	}

	private static void LoadEncryptedData(string path, Action<byte[]> cb)
	{
		using (FileStream file = File.OpenRead(path))
		{
			using (BinaryReader reader = new BinaryReader(file))
			{
				var ciphertext = reader.ReadAllBytes();

				// Same flow as the string overload, but the decrypted result is passed on as raw
				// bytes.
				if (ciphertext.Length > 0)
				{
					MonoSingleton<ProtocolCipher>.get.Decrypt(ciphertext, delegate(byte[] plaindata)
																				{
																					file.Close();
																					file.Dispose();
																					cb(plaindata);
																				});
				}
				else
				{
					fxLog.Error("EncryptedFile -> LoadEncryptedData", "File at path: " + path + " is 0 in length!");
					cb(null);
				}
			}
		}
	}
	
	public static void SaveData(string path, string data, Action cb)
	{
		// Empty data deletes the file instead of saving it, and cb is not called in this case.
		if(string.IsNullOrEmpty(data))
		{
			fxLog.Warn("EncryptedFile -> SaveData", string.Format("Data is empty! Removing file: {0}", path));
			File.Delete(path);
			return;
		}

		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately((() => SaveEncryptedData(path, data, cb)));
	}
	
	public static void LoadData(string path, Action<string> cb)
	{
		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
			// The existence check runs inside the deferred action, so it sees the file as it is
			// once the cipher is ready.
			if (File.Exists(path))
				LoadEncryptedData(path, cb);
			else
				cb(null);
		});
	}

	public static void LoadData(string path, Action<byte[]> cb)
	{
		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
			if (File.Exists(path))
				LoadEncryptedData(path, cb);
			else
				cb(null);
		});
	}
}
