/*
 * Drives background music playlists through MasterAudio. StartBuilderMusic launches a coroutine
 * job that alternates the ambient and builder playlists without end. The battle, victory, defeat
 * and scan starters kill that job and switch to their single playlist. Killing the job first
 * matters, because a still-running loop would otherwise switch back to ambient or builder once its
 * wait ran out.
 */
using UnityEngine;
using System.Collections;

public class MusicManager : MonoSingleton<MusicManager>
{
	Job _builder_music_job;

    /// <summary>
    /// Ambient plays for this many clip lengths before the loop switches to builder, while builder
    /// gets one clip length; a 60 s ambient clip keeps ambient for 180 s.
    /// </summary>
    static int TIMES_TO_PLAY_AMBIENT_BEFORE_BUILDER_MUSIC = 3;
    /// <summary>
    /// Fallback wait used when the playlist reports no clip or a zero-length one, so the loop
    /// doesn't flip playlists every frame.
    /// </summary>
    static int MIN_SECONDS_COUNT_TO_CHANGE_PLAYLIST_IF_NOVALID_CLIP = 15;

    /// <summary>
    /// Reset to true at each coroutine start, so every run begins with ambient instead of
    /// continuing the old alternation.
    /// </summary>
    bool first_time_builder_music_play = true;

    MasterAudioConstants.AvailablePlaylistsEnum _current_builder_music;

	IEnumerator builderMusicChanger()
    {
        // Without an App instance and a loaded audio bundle the job ends at once and no playlist
        // is changed.
        if ( !App.isInstantinated || !App.@get.AudioBundleLoaded ) yield break;

        first_time_builder_music_play = true;
        float lastPlaylistChangedTime = 0f;
		while ( true )
		{
            if ( first_time_builder_music_play )
            {
                first_time_builder_music_play = false;
                _current_builder_music = MasterAudioConstants.AvailablePlaylistsEnum.ambient;
            }
            else
            {
                if ( _current_builder_music == MasterAudioConstants.AvailablePlaylistsEnum.ambient )
                {
                    _current_builder_music = MasterAudioConstants.AvailablePlaylistsEnum.builder;
                }
                else
                {
                    _current_builder_music = MasterAudioConstants.AvailablePlaylistsEnum.ambient;
                }
            }

            // The clip is read right after the switch, so the clip reported for the new playlist
            // sets the wait length.
            MasterAudio.ChangePlaylistByName( MasterAudioConstants.AvailablePlaylistsEnumStr( _current_builder_music ), true );
            lastPlaylistChangedTime = Time.realtimeSinceStartup;  

            AudioClip current_clip = App.@get.AudioPlayListController.CurrentPlaylistClip;
			if ( current_clip != null )
            {
                // Waits use realtimeSinceStartup, so they run on real time and are unaffected by
                // Time.timeScale.
                float time = Time.realtimeSinceStartup;
                if( _current_builder_music == MasterAudioConstants.AvailablePlaylistsEnum.ambient )
                {                    
                    while ( Mathf.Abs( Time.realtimeSinceStartup - time ) <= ( current_clip.length * TIMES_TO_PLAY_AMBIENT_BEFORE_BUILDER_MUSIC ) )
                        yield return null;
                }
                else
                {
                    while ( Mathf.Abs( Time.realtimeSinceStartup - time ) <= current_clip.length )
                        yield return null;
                }
            }

            // With no clip, or a clip of length zero, the loop waits until 15 s have passed since
            // the playlist change before alternating again.
            if ( current_clip == null || current_clip.length == 0 )
            {
                while (Mathf.Abs(Time.realtimeSinceStartup - lastPlaylistChangedTime) < MIN_SECONDS_COUNT_TO_CHANGE_PLAYLIST_IF_NOVALID_CLIP)
                    yield return null;
            }

            yield return null;
		}
	}
	
	public void StartBuilderMusic()
	{
		// Kills any previous job first, so two loops never alternate the playlist at once.
		KillBuilderMusicJob();
		
		_builder_music_job = Job.make( builderMusicChanger() );
	}	
	
	public void StartBattleMusic()
	{
		KillBuilderMusicJob();

		var battleListName = MasterAudioConstants.AvailablePlaylistsEnumStr( MasterAudioConstants.AvailablePlaylistsEnum.battle );
		// Switches only when the current playlist differs, so calling this while battle music
		// already plays doesn't restart it. Without App or a playlist controller it only stops the
		// builder loop.
		if(App.isInstantinated && App.@get.AudioPlayListController != null && App.@get.AudioPlayListController.PlaylistName != battleListName)
		{
			MasterAudio.ChangePlaylistByName( battleListName, true );
		}
	}	
	
	public void StartVictoryMusic()
	{
		KillBuilderMusicJob();

		var victoryListName = MasterAudioConstants.AvailablePlaylistsEnumStr( MasterAudioConstants.AvailablePlaylistsEnum.victory );
		if(App.isInstantinated && App.@get.AudioPlayListController != null && App.@get.AudioPlayListController.PlaylistName != victoryListName)
		{
			MasterAudio.ChangePlaylistByName( victoryListName, true );
		}
	}	
	
	public void StartDefeatMusic()
	{
		KillBuilderMusicJob();

		var defeatListName = MasterAudioConstants.AvailablePlaylistsEnumStr( MasterAudioConstants.AvailablePlaylistsEnum.defeat );
		if(App.isInstantinated && App.@get.AudioPlayListController != null && App.@get.AudioPlayListController.PlaylistName != defeatListName)
		{
			MasterAudio.ChangePlaylistByName( defeatListName, true );
		}
	}	

    public void StartScanMusic()
    {
        KillBuilderMusicJob();

        var scanListName = MasterAudioConstants.AvailablePlaylistsEnumStr( MasterAudioConstants.AvailablePlaylistsEnum.scan );
        if ( App.isInstantinated && App.@get.AudioPlayListController != null && App.@get.AudioPlayListController.PlaylistName != scanListName )
        {
            MasterAudio.ChangePlaylistByName( scanListName, true );
        }
    }

	/// <summary>
	/// Kills the job if one exists and clears the field either way, so later starters see no job.
	/// </summary>
	void KillBuilderMusicJob()
	{
		if ( _builder_music_job != null )
			JobHelper.kill_job( _builder_music_job );
		_builder_music_job = null;
	}	
}
