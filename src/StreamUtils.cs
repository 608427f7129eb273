/// <summary>
/// Reads a BinaryReader to its end in 4096-byte chunks through a MemoryStream and returns all bytes
/// as one array.
/// </summary>
public static class StreamUtils
{
	public static byte[] ReadAllBytes(this System.IO.BinaryReader reader)
	{
		using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
		{
			byte[] buffer = new byte[4096];
			int read;
			while ((read = reader.Read(buffer, 0, buffer.Length)) > 0)
			{
				stream.Write(buffer, 0, read);
			}

			return stream.ToArray();
		}
	}
}
