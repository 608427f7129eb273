/*
 * Applies a settings map sent to the client and reports device info before that happens.
 * GetSystemInfo returns the device info map only until SetFeatures runs, because SetFeatures sets
 * fullDeviceStatsSend first; resetDeviceStatSent makes the info available again. SetFeatures then
 * calls one setter per feature in a fixed order. Each setter reads its key with a default and
 * either stores the result in a public static field or pushes it into the renderer, camera,
 * screenshot or sprite systems. A setter that throws ends the run inside the try, so the setters
 * before it keep their effect and the ones after it are skipped.
 */
using System;
using System.Collections.Generic;

public static class DeviceFeatures
{
	public enum DeviceType
	{
		unknown,
		known
	};
	
	/// <summary>
	/// Only SetDeviceType assigns this. It stays unknown until a settings map arrives, and also
	/// when the map's type key names no member.
	/// </summary>
	public static DeviceType type = DeviceType.unknown;
	public static bool IsLowMemoryDevice = false;
	public static bool UnityKeyboard = false;
	public static string SaleType = string.Empty;
	public static bool SendFullBattleLog;
	
	/// <summary>
	/// While true, GetSystemInfo returns null, so the full device info is handed out at most once
	/// per reset.
	/// </summary>
	private static bool fullDeviceStatsSend = false;
	public static bool ShouldNotSendCollectStats = false;

	public static Dictionary<string, string> GetSystemInfo()
	{
		if (fullDeviceStatsSend)
		{
			return null;
		}

		var infoMap = DeviceUtils.GetSystemInfo();
		
		// Only the presence of the stored key matters here; the value added is always the string
		// true.
		if(PlayerPrefsManager.HasKey("low_memory"))
		{
			infoMap.Add("low_memory", "true");
		}
		
		// The keyboard entry exists only on Android, so readers of the map cannot count on it on
		// other platforms.
		if (PlatformHelper.currentPlatform() == Platforms.android)
		{
			infoMap.Add("keyboard", AndroidKeyboard.GetCurrentIME());
		}

		return infoMap;
	}

	public static void resetDeviceStatSent()
	{
		fullDeviceStatsSend = false;
	}

	public static void SetFeatures(Dictionary<string, object> perf_settings)
	{
		if (perf_settings == null) return;

		try
		{
			// Set before any setter runs, so even a run that throws midway still blocks
			// GetSystemInfo.
			fullDeviceStatsSend = true;
			// Unboxing with (bool) or (int) needs the stored value to be exactly that type. Any
			// other boxed type throws InvalidCastException, which the catch below logs, ending the
			// run.
			SendFullBattleLog = (bool) perf_settings.GetValueOrDefault("full_battle_log", false);
			SetDeviceType(perf_settings);
			SetTargetFPS(perf_settings);
			SetLowMemoryDevice(perf_settings);
			SetShadows(perf_settings);
			SetLandParticleAvalible(perf_settings);
			SetHideLandChessAvalible(perf_settings);
			SetScreenshootFeature(perf_settings);
			SetAvalibleRestoreBlackImages(perf_settings);
			SetShouldSendStatFlat(perf_settings);
			SetKeyboardType(perf_settings);
			SetSaleType(perf_settings);
			SetHighPerfomanceCamera(perf_settings);
		}
		catch (Exception ex)
		{
			fxLog.Error(ex);
		}
	}
	
	static void SetShadows(Dictionary<string, object> perf_settings)
	{
		if (Feature.ShadowsEnabled())
		{
			// The integer is cast straight to the enum. The default 0 maps to the member with
			// value 0, and any other number is kept even if no member defines it.
			var shadow_quality_int = (int) perf_settings.GetValueOrDefault("shadows", 0);
			var shadow_quality = (SceneRenderMgr.SHADOW_QUALITY_ENUM) shadow_quality_int;
			
			var self_receive_shadows = (bool) perf_settings.GetValueOrDefault("shadows_self_receive", true);
			var shadow_from_units = (bool) perf_settings.GetValueOrDefault("shadows_from_units", true);
			
			SubsystemMgrBase<SceneRenderMgr>.instance.SetShadowQuality(shadow_quality, self_receive_shadows, shadow_from_units);
			fxLog.Debug("DeviceFeatures -> SetShadows", string.Format("Shadow quality={0}", shadow_quality));
			fxLog.Debug("DeviceFeatures -> SetShadows", string.Format("shadows_self_receive={0}", self_receive_shadows));
			fxLog.Debug("DeviceFeatures -> SetShadows", string.Format("shadows_from_units={0}", shadow_from_units));
		}
		else
		{
			fxLog.Debug("DeviceFeatures -> SetShadows", "Shadow disable by FeatureAvailable");
		}
	}
	
	static void SetHighPerfomanceCamera(Dictionary<string, object> perf_settings)
	{
		// Returns before reading the flag while the tutorial is incomplete. A false flag or a
		// missing camera also leaves the camera untouched, so nothing here switches high
		// performance mode off.
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
			return;

		var high_perfomance_camera = (bool) perf_settings.GetValueOrDefault("high_perfomance_camera", false);
		
		if (high_perfomance_camera && MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.heightControl.SetCameraToHighPerfomanceMode();
			fxLog.Debug("DeviceFeatures -> SetHighPerfomanceCamera", "Set high perfomance camera");
		}
	}

	static void SetLandParticleAvalible(Dictionary<string, object> perf_settings)
	{
		var lend_particle_avalible = (bool) perf_settings.GetValueOrDefault("lend_particle_avalible", true);
		SubsystemMgrBase<SceneRenderMgr>.instance.PrepareLandParticle(lend_particle_avalible);
		fxLog.Debug("DeviceFeatures -> SetLandParticleAvalible", string.Format("Lend particle alow (lend_particle_avalible) ={0}", lend_particle_avalible));
	}

	static void SetHideLandChessAvalible(Dictionary<string, object> perf_settings)
	{
		var hade_land_chess = (bool) perf_settings.GetValueOrDefault("hade_land_chess", true);
		SubsystemMgrBase<SceneRenderMgr>.instance.GetChessViewController().FeatureAvalible = hade_land_chess;
	}

	static void SetScreenshootFeature(Dictionary<string, object> perf_settings)
	{
		var snapshotLayer = PureGUI.PureCamera.SnapshotLayer;

		if (snapshotLayer == null)
		{
			return;
		}

		// When their keys are missing, both screenshot flags default to allowed and the creation
		// method defaults to 1.
		snapshotLayer.AlowScreenshot = (bool) perf_settings.GetValueOrDefault("screenshoot_avalible", true);
		snapshotLayer.AlowBlurScreenshot = (bool) perf_settings.GetValueOrDefault("screenshoot_blur_avalible", true);
		snapshotLayer.ScreenshotMethod = (PureGUI.ScreenshotMethod) (int) perf_settings.GetValueOrDefault("screenshoot_texture_creation_type", 1);
		
		fxLog.Debug("DeviceFeatures -> SetScreenshootFeature", string.Format("Screenshot alow (screenshoot_avalible) ={0}", snapshotLayer.AlowScreenshot));
		fxLog.Debug("DeviceFeatures -> SetScreenshootFeature", string.Format("Screenshot blur (screenshoot_blur_avalible) ={0}", snapshotLayer.AlowBlurScreenshot));
		fxLog.Debug("DeviceFeatures -> SetScreenshootFeature", string.Format("Screenshot creation method (screenshoot_texture_creation_type) ={0}", snapshotLayer.ScreenshotMethod));

		// Without blur, the quality is pinned to 1, replacing whatever value was set before.
		if (!snapshotLayer.AlowBlurScreenshot)
		{
			snapshotLayer.GameScreenQuality = 1f;
			fxLog.Debug("DeviceFeatures -> SetScreenshootFeature", string.Format("Screenshot without blur forse set GameScreenQuality=1.0f"));
		}
	}

	static void SetAvalibleRestoreBlackImages(Dictionary<string, object> perf_settings)
	{
		fxLog.Warn("DeviceFeatures -> SetAvalibleRestoreBlackImages", "SetAvalibleRestoreBlackImages");
		PureGUI.PureResourceSprite.AdrenoFailure = (bool) perf_settings.GetValueOrDefault("adreno_failure", false);
	}

	static void SetLowMemoryDevice(Dictionary<string, object> perf_settings)
	{
		var low_memory = (bool) perf_settings.GetValueOrDefault("low_memory", false);
		IsLowMemoryDevice = low_memory;
		fxLog.Debug("DeviceFeatures -> SetLowMemoryDevice", string.Format("Low memory device={0}", low_memory));
	}

	static void SetKeyboardType(Dictionary<string, object> perf_settings)
	{
		var unity_keyboard = (bool) perf_settings.GetValueOrDefault("unity_keyboard", false);
		UnityKeyboard = unity_keyboard;
		fxLog.Debug("DeviceFeatures -> SetKeyboardType", string.Format("Unity Keyboard={0}", unity_keyboard));
	}

	static void SetSaleType(Dictionary<string, object> perf_settings)
	{
		var sale_type = (string) perf_settings.GetValueOrDefault("sale_type", string.Empty);
		SaleType = sale_type;
		fxLog.Debug("DeviceFeatures -> SetSaleType", string.Format("Sale Type={0}", sale_type));
	}

	static void SetDeviceType(Dictionary<string, object> perf_settings)
	{
		// The stored value is converted with ToString and matched by name, so a map with type set
		// to known gives DeviceType.known. A string that names no member leaves type at unknown,
		// because TryParse resets its out value first and the result is ignored.
		EnumUtils.TryParse(perf_settings.GetValueOrDefault("type", DeviceFeatures.DeviceType.unknown.ToString()).ToString(), out type);
		fxLog.Debug("DeviceFeatures -> SetDeviceType", string.Format("Device type={0}", type));
	}

	static void SetTargetFPS(Dictionary<string, object> perf_settings)
	{
		// A missing key gives 30 frames per second.
		UnityEngine.Application.targetFrameRate = (int) perf_settings.GetValueOrDefault("targetFPS", 30);
		fxLog.Debug("DeviceFeatures -> SetTargetFPS", string.Format("targetFrameRate={0}", UnityEngine.Application.targetFrameRate));
	}

	static void SetShouldSendStatFlat(Dictionary<string, object> perf_settings)
	{
		var should_not_send_stat = (bool) perf_settings.GetValueOrDefault("should_not_send_stat", false);
		
		// Only ever raises the flag. A later map with false leaves an earlier true in place, since
		// nothing in this class clears it.
		if (should_not_send_stat)
		{
			fxLog.Warn("DeviceFeatures -> SetShouldSendStatFlat", "Disabling stat sending");
			ShouldNotSendCollectStats = true;
		}
	}
}
