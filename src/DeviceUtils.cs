using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Device description for the statistics.
/// </summary>
public static class DeviceUtils
{
	/// <summary>
	/// A new map each call, so callers may add their own keys (DeviceFeatures adds "low_memory" and
	/// "keyboard", so those are never set here).
	/// </summary>
	public static Dictionary<string, string> GetSystemInfo()
	{
		Dictionary<string, string> info = new Dictionary<string, string>();
		info.Add("platform", Application.platform.ToString());
		info.Add("device_model", SystemInfo.deviceModel);
		info.Add("graphics_device", SystemInfo.graphicsDeviceName);
		info.Add("screen_width", Screen.width.ToString());
		info.Add("screen_height", Screen.height.ToString());
		info.Add("screen_dpi", Screen.dpi.ToString());
		return info;
	}
}
