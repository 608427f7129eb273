/*
 * Gzip-compresses bytes, and decompresses gzip bytes into UTF-8 text, as coroutine jobs that
 * handle one chunk per frame so large payloads are spread over frames. Results arrive only through
 * callbacks. A null input, or an exception on read or flush, gives null results rather than a
 * thrown exception.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Ionic.Zlib;

public class GZipHelper : MonoSingleton<GZipHelper>
{
	public void Decompress(byte[] data, Action<string> cb)
	{
		// Adapts the two-argument result to a text-only callback by dropping the first argument,
		// which DecompressData passes as null in every case.
		Job.make(DecompressData(data, delegate(string p1, string p2)
		{
			cb(p2);
		}), true);
	}

	public void Decompress(byte[] data, Action<string, string> cb)
	{
		Job.make(DecompressData(data, cb), true);
	}

	public void Compress(byte[] data, Action<byte[]> cb, bool immediately = false)
	{
		Job.make(CompressData(data, cb, immediately), true);
	}

	private IEnumerator DecompressData(byte[] data, Action<string, string> cb)
	{
		if (data == null)
		{
			cb(null, null);
		}
		else
		{
			using (MemoryStream outputMemory = new MemoryStream())
			{
				using (MemoryStream msDecomp = new MemoryStream(data))
				{
					using (GZipStream csDecomp = new GZipStream(msDecomp, CompressionMode.Decompress))
					{
						byte[] buffer = new byte[4096];
						int read;
						// Each read is wrapped, so a corrupt stream is logged and ends with
						// cb(null, null) instead of throwing inside the coroutine.
						if (!ReadData(csDecomp, buffer, out read))
						{
							cb(null, null);
							yield break;
						}
						while (read > 0)
						{
							outputMemory.Write(buffer, 0, read);
							yield return null;
							if (!ReadData(csDecomp, buffer, out read))
							{
								cb(null, null);
								yield break;
							}
						}
						if (!Flush(csDecomp))
						{
							cb(null, null);
							yield break;
						}
					}
				}
				byte[] outputData = outputMemory.ToArray();
				// On success the first argument is null and the second holds the decoded text.
				cb(null, new UTF8Encoding().GetString(outputData, 0, outputData.Length));
			}
		}
	}

	private bool ReadData(GZipStream csDecomp, byte[] buffer, out int read)
	{
		read = 0;
		try
		{
			read = csDecomp.Read(buffer, 0, buffer.Length);
			return true;
		}
		catch (Exception ex)
		{
			fxLog.Error(this, ex.ToString());
			return false;
		}
	}

	private bool Flush(GZipStream csDecomp)
	{
		try
		{
			csDecomp.Flush();
			return true;
		}
		catch (Exception ex)
		{
			fxLog.Error(this, ex.ToString());
			return false;
		}
	}

	private IEnumerator CompressData(byte[] data, Action<byte[]> cb, bool immediately = false)
	{
		if (data == null)
		{
			cb(null);
		}
		else
		{
			using (MemoryStream outPutMemory = new MemoryStream())
			{
				using (GZipStream msCompress = new GZipStream(outPutMemory, CompressionMode.Compress))
				{
					byte[] buffer = new byte[1024];
					int lastIndex = 0;
					int x = 0;
					// Input is copied into a 1024-byte buffer and only the filled part is written:
					// 2500 bytes go out as 1024, 1024 and 452, with a frame yield after each chunk
					// unless immediately is set.
					while (x <= data.Length - 1)
					{
						int i;
						for (i = 0; i < buffer.Length; i++)
						{
							if (x > data.Length - 1)
							{
								break;
							}
							buffer[i] = data[x];
							x++;
							lastIndex = i;
						}
						msCompress.Write(buffer, 0, lastIndex + 1);
						if (!immediately)
						{
							yield return null;
						}
					}
					msCompress.Flush();
				}
				cb(outPutMemory.ToArray());
			}
		}
	}
}
