/// <summary>
/// Keeps MasterAudio music and effects volumes in step with the "Music_Volume" and "SFX_Volume"
/// prefs strings behind one on/off switch. Reading SoundOn first stores the live volumes if a key
/// is missing, then parses both strings, falling back to the live value if parsing fails. It pushes
/// any differing value into MasterAudio and reports on when either volume is above 0. Switching off
/// remembers the current levels, or 1 for both if both were already 0, and zeroes them; switching
/// on restores the remembered levels, which start at 1. Either way, both levels are then saved to
/// prefs.
/// </summary>
public class WebSoundController
{
	private static float _beforeSwitchOffPlaylistVolume = 1f;

	private static float _beforeSwitchOffEffectsVolume = 1f;

	public static bool SoundOn
	{
		get
		{
			float playlistMasterVolume = MasterAudio.PlaylistMasterVolume;
			float masterVolumeLevel = MasterAudio.MasterVolumeLevel;
			WebSoundController.SaveSoundSettingsToPlayerPrefsIfNotSaved();
			WebSoundController.ReadSoundSettingsFromPlayerPrefs(ref playlistMasterVolume, ref masterVolumeLevel);
			WebSoundController.CheckMasterAudioVolume(playlistMasterVolume, masterVolumeLevel);
			return playlistMasterVolume > 0f || masterVolumeLevel > 0f;
		}
		set
		{
			WebSoundController.RememberSoundSettingsBeforeSwitchOff(value);
			WebSoundController.CheckMasterAudioVolume((!value) ? 0f : WebSoundController._beforeSwitchOffPlaylistVolume, (!value) ? 0f : WebSoundController._beforeSwitchOffEffectsVolume);
			WebSoundController.SaveSoundSettings();
		}
	}

	private static void ReadSoundSettingsFromPlayerPrefs(ref float musicVolume, ref float effectsVolume)
	{
		if (!float.TryParse(PlayerPrefsManager.GetString("Music_Volume"), out musicVolume))
		{
			musicVolume = MasterAudio.PlaylistMasterVolume;
		}
		if (!float.TryParse(PlayerPrefsManager.GetString("SFX_Volume"), out effectsVolume))
		{
			effectsVolume = MasterAudio.MasterVolumeLevel;
		}
	}

	private static void SaveSoundSettingsToPlayerPrefsIfNotSaved()
	{
		if (!PlayerPrefsManager.HasKey("Music_Volume"))
		{
			PlayerPrefsManager.SetString("Music_Volume", MasterAudio.PlaylistMasterVolume.ToString());
		}
		if (!PlayerPrefsManager.HasKey("SFX_Volume"))
		{
			PlayerPrefsManager.SetString("SFX_Volume", MasterAudio.MasterVolumeLevel.ToString());
		}
	}

	private static void RememberSoundSettingsBeforeSwitchOff(bool value)
	{
		if (!value)
		{
			WebSoundController._beforeSwitchOffPlaylistVolume = ((MasterAudio.PlaylistMasterVolume > 0f || MasterAudio.MasterVolumeLevel > 0f) ? MasterAudio.PlaylistMasterVolume : 1f);
			WebSoundController._beforeSwitchOffEffectsVolume = ((MasterAudio.MasterVolumeLevel > 0f || MasterAudio.PlaylistMasterVolume > 0f) ? MasterAudio.MasterVolumeLevel : 1f);
		}
	}

	public static void SaveSoundSettings()
	{
		PlayerPrefsManager.SetString("Music_Volume", MasterAudio.PlaylistMasterVolume.ToString());
		PlayerPrefsManager.SetString("SFX_Volume", MasterAudio.MasterVolumeLevel.ToString());
	}

	private static void CheckMasterAudioVolume(float musicVolume, float effectsVolume)
	{
		if (MasterAudio.PlaylistMasterVolume != musicVolume)
		{
			WebSoundController.SetPlaylistMasterVolume(musicVolume);
		}
		if (MasterAudio.MasterVolumeLevel != effectsVolume)
		{
			WebSoundController.SetGlobalSFXVolume(effectsVolume);
		}
	}

	private static void SetPlaylistMasterVolume(float val)
	{
		MasterAudio.PlaylistMasterVolume = val;
	}

	private static void SetGlobalSFXVolume(float val)
	{
		MasterAudioConstants.SetGlobalSFXValue(val);
	}
}
