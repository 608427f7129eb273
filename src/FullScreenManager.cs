using UnityEngine;

/// <summary>
/// Full-screen switch of the web player (created on the canvas platform only).
/// </summary>
public class FullScreenManager : MonoSingleton<FullScreenManager>
{
	public void ToggleFullscreen()
	{
		Screen.fullScreen = !Screen.fullScreen;
		fxLog.Debug(this, "Full screen: " + Screen.fullScreen);
	}
}
