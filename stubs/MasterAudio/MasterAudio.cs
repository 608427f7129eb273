// Stand-in for Master Audio (global MasterAudio, PlaylistController, PlaySoundResult): plain, nothing is heard; volumes and playlists keep the values set.
using System.Collections.Generic;
using UnityEngine;

public class MasterAudio : MonoBehaviour
{
	public class MusicSetting
	{
		public AudioClip clip;
	}

	public class Playlist
	{
		public string playlistName;
		public List<MusicSetting> MusicSettings = new List<MusicSetting>();
	}

	private static MasterAudio _instance;
	private static float _masterVolumeLevel = 1f;
	private static float _playlistMasterVolume = 1f;

	public List<Playlist> musicPlaylists = new List<Playlist>();

	/// <summary>
	/// The Master Audio object of the scene, once it has woken up.
	/// </summary>
	public static MasterAudio Instance
	{
		get { return _instance; }
	}

	public static float MasterVolumeLevel
	{
		get { return _masterVolumeLevel; }
		set { _masterVolumeLevel = value; }
	}

	public static float PlaylistMasterVolume
	{
		get { return _playlistMasterVolume; }
		set { _playlistMasterVolume = value; }
	}

	private void Awake()
	{
		_instance = this;
	}

	public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
	{
		return null;
	}

	public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans)
	{
		return false;
	}

	public static PlaySoundResult PlaySound3DAtVector3(string sType, Vector3 sourcePosition)
	{
		return null;
	}

	/// <summary>
	/// Makes the named playlist the current one of the scene's PlaylistController.
	/// </summary>
	public static void ChangePlaylistByName(string playlistName, bool playFirstClip = true)
	{
		if (PlaylistController.Instance != null)
		{
			PlaylistController.Instance.ChangePlaylist(playlistName, playFirstClip);
		}
	}
}

public class PlaylistController : MonoBehaviour
{
	private static PlaylistController _instance;

	private string playlistName = string.Empty;

	public static PlaylistController Instance
	{
		get { return _instance; }
	}

	public string PlaylistName
	{
		get { return playlistName; }
	}

	/// <summary>
	/// The clip playing: none, as nothing is played.
	/// </summary>
	public AudioClip CurrentPlaylistClip
	{
		get { return null; }
	}

	private void Awake()
	{
		_instance = this;
	}

	public void ChangePlaylist(string newPlaylistName, bool playFirstClip = true)
	{
		playlistName = newPlaylistName;
	}
}

/// <summary>
/// What a play call did; nothing is played here, so no call returns one.
/// </summary>
public class PlaySoundResult
{
}
