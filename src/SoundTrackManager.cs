/*
 * Loads the music track list from the game config and makes sure MasterAudio has a playlist for
 * every playlist name found there. Init starts a job that waits for Config to load; if a
 * MasterAudio is assigned, the music config is then parsed into a priority-ordered enumerator over
 * the tracks. DownloadNextTrack advances that shared enumerator by one track per call, fetches the
 * track from cache or network, and raises PlaylistsDownloaded when no tracks remain.
 * StartPlaylistOrAmbient switches to a playlist directly only when that playlist already holds a
 * clip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class SoundTrackManager : MonoSingleton<SoundTrackManager>
{
    private SoundTrackCollection _soundTrackCollection;
    /// <summary>
    /// Shared cursor into TracksByPriority. ParseConfig sets it and DownloadNextTrack advances it,
    /// so ParseConfig must run first.
    /// </summary>
    private IEnumerator<SoundTrackCollection.SoundTrack> _track;
    private MasterAudioConstants.AvailablePlaylistsEnum currentPlaylistName;
    public MasterAudio _masterAudio;
    public Callback PlaylistsDownloaded;
    public Callback TrackDownloaded;
    
    private class DownloadResult
    {
        private bool Success;
        private WWW www;
    }

    private static string _suffics = ".mp3";
    public AudioClip current_clip;
    private AudioSource audioClip;

    public void Init()
    {
        Job.make(StartLoading());
    }

    IEnumerator StartLoading()
    {
        while (!MonoSingleton<Config>.get.ConfigLoaded)
        {
            yield return null;
        }
        // Waits one extra frame after ConfigLoaded turns true before parsing.
        yield return null;
        ConfigLoaded();
    }

    void ConfigLoaded()
    {
        fxLog.Warn(this, "Config loaded: start SoundTrackManager initialize");

        // Without a MasterAudio the config is not parsed, so _track and the track collection stay
        // unset.
        if (_masterAudio == null)
        {
            return;
        }

        ParseConfig(); 
    }

    string currentPlaylistNameStr()
    {
        return System.Enum.GetName(typeof(MasterAudioConstants.AvailablePlaylistsEnum), currentPlaylistName);
    }

    public void StartPlayPlaylist(MasterAudioConstants.AvailablePlaylistsEnum pl)
    {
        fxLog.Debug(this, "Current playlist " + pl);
        currentPlaylistName = pl;
        MasterAudio.ChangePlaylistByName(this.currentPlaylistNameStr(), true);
    }

    public void StartPlaylistOrAmbient(MasterAudioConstants.AvailablePlaylistsEnum pl)
    {
        this.currentPlaylistName = pl;
        var playList = GetPlayListByName(currentPlaylistNameStr());
        // A playlist counts as playable when any of its MusicSettings has a clip. A missing
        // playlist counts as not playable.
        var check = CheckPlayListForSound(playList);
        if (check)
        {
            MasterAudio.ChangePlaylistByName(this.currentPlaylistNameStr(), true);
        }
        else
        {
            Job.make(startPlayRemotePlaylist(pl));
        }
    }

    public IEnumerator startPlayRemotePlaylist(MasterAudioConstants.AvailablePlaylistsEnum pl)
    {
        yield return new WaitForSeconds(100.0f);
    }

    IEnumerator DownloadNextTrack()
    {
        fxLog.Warn(this, "Download new track");

        bool hasNext = _track.MoveNext();
        if (!hasNext)
        {
            if (PlaylistsDownloaded != null)
            {
                PlaylistsDownloaded();
            }
            yield break;
        }
        // The URI is url/name plus the suffix, e.g. url a and name b give a/b.mp3.
        string uri = string.Format("{0}/{1}{2}", _track.Current.url, _track.Current.name, _suffics);

        // The track's version acts as the cache version, so raising it makes the clip download
        // again instead of loading the cached copy.
        WWW www = WWW.LoadFromCacheOrDownload(uri, _track.Current.version);
        yield return www;
        ResourceDownloaded(uri, _track.Current.version, www);
    }

    bool CheckPlayListForSound(MasterAudio.Playlist playlist)
    {
        if (playlist == null)
        {
            return false;
        }

        foreach (var track in playlist.MusicSettings)
        {
            if (track.clip != null)
            {
                return true;
            }
        }

        return false;
    }

    void ResourceDownloaded(string uri, int version, WWW www)
    {
    }

    /// <summary>
    /// Linear search by exact name. Returns null when no playlist matches.
    /// </summary>
    private MasterAudio.Playlist GetPlayListByName(string name)
    {
        foreach (var item in _masterAudio.musicPlaylists)
        {
            if (item.playlistName == name)
            {
                return item;
            }
        }

        return null;
    }

    void ParseConfig()
    {
        fxLog.Warn(this, "Parse config");

        var music = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("music");

        // The config must give music.tracks as an array of dictionaries. Otherwise tracks is null
        // and the Length read below throws.
        Dictionary<string, object>[] tracks = music["tracks"] as Dictionary<string, object>[];

        var list = new List<SoundTrackCollection.SoundTrack>();
        _soundTrackCollection = new SoundTrackCollection();

        fxLog.Warn(this, "Loaded tracks count: " + tracks.Length);

        foreach (var track in tracks)
        {
            // A priority or version that is not an int defaults to 0.
            var soundTrack = new SoundTrackCollection.SoundTrack
            {
                name = track["name"] as string,
                playlist = track["playlist"] as string,
                priority = track["priority"] is int ? (int)track["priority"] : 0,
                url = track["url"] as string,
                version = track["version"] is int ? (int)track["version"] : 0,
            };
            list.Add(soundTrack);

                // Adds an empty MasterAudio playlist the first time each playlist name is seen, so
                // later lookups by name find it.
                if (GetPlayListByName(soundTrack.playlist) == null)
                {
                    var newList = new MasterAudio.Playlist
                    {
                        playlistName = soundTrack.playlist
                    };

                    _masterAudio.musicPlaylists.Add(newList);
                }

        }

        _soundTrackCollection.tracks = list.ToArray();

        if (_soundTrackCollection != null)
            _track = _soundTrackCollection.TracksByPriority().GetEnumerator();
    }

}
