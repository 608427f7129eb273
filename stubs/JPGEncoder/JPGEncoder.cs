// Stand-in for the JPGEncoder snippet (global JPGEncoder): plain, done at once with no image data.
using UnityEngine;

public class JPGEncoder
{
	public bool isDone;

	public JPGEncoder(Texture2D texture)
	{
		isDone = true;
	}

	/// <summary>
	/// The encoded image: empty, since nothing is rendered.
	/// </summary>
	public byte[] GetBytes()
	{
		return new byte[0];
	}
}
