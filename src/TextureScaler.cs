using System.Collections;
using UnityEngine;

/// <summary>
/// Texture scaling as a coroutine step. Kept plain: the texture is applied as it is, not
/// resampled, and the caller goes on after one frame.
/// </summary>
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
