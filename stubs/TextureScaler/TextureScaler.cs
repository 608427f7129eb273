// Stand-in for the TextureScaler snippet (global TextureScaler): plain, the texture is applied as it is, not resampled,
// and the caller goes on after one frame.
using System.Collections;
using UnityEngine;

public static class TextureScaler
{
	public static IEnumerator Scale(Texture2D tex, int width, int height, bool bilinear = false, int pixelsPerFrame = 0)
	{
		yield return null;
		if (tex != null)
		{
			tex.Apply();
		}
	}
}
