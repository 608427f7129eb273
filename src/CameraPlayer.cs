/*
 * Replays a recorded camera path as a list of tracks, each built from one waypoint and the time
 * since the previous waypoint's key. Play starts or resumes a Job whose coroutine stores the
 * server start time and adds one child job per track. AddTracks appends later waypoints to a live
 * replay, and Stop kills the job. GetCurrentWaypoint snapshots the live GameCamera's position,
 * height percent, rotation and look angle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class CameraPlayer
{
	List<Track> _tracks;
	Job _replayJob;
	long _time = 0;
	public static long startTime = 0;

	public CameraPlayer(Dictionary<long, Waypoint> waypoints)
	{
		InitTracks(waypoints);
	}

	void InitTracks(Dictionary<long, Waypoint> waypoints)
	{
		_tracks = new List<Track>();
		_time = 0;
		
		foreach (var pair in waypoints)
		{
			// Keys are treated as times, and duration is the gap since the previous key, starting
			// from 0. Keys 1000 and 2500 give durations of 1000 and 1500, in the dictionary's
			// enumeration order.
			var duration = pair.Key - _time;
			_time = pair.Key;
			_tracks.Add(new Track(pair, duration));
		}
	}

	public bool Initialized
	{
		get { return _tracks != null && _tracks.Count > 0; }
	}

	public void Play()
	{
		if (!Initialized)
		{
			return;
		}

		if (_replayJob == null)
		{
			_replayJob = new Job(Replay());
			_replayJob.start();
		}
		if (_replayJob.paused)
		{
			_replayJob.start();
		}
	}

	public void Stop()
	{
		if (_replayJob == null || !_replayJob.running)
			return;
		_replayJob.kill();
		_replayJob = null;
	}

	public void Pause()
	{
		if (_replayJob != null && _replayJob.running)
		{
			_replayJob.pause();
		}
	}

	IEnumerator Replay()
	{
		if (_tracks == null || _tracks.Count == 0)
		{
			yield break;
		}
		
		if (!MonoSingleton<SyncQueue>.isInstantinated) 
			yield break;
		
		// Stored in a static field, so it is shared by every player.
		startTime = MonoSingleton<SyncQueue>.get.serverTime;
		
		foreach (var track in _tracks)
		{
			_replayJob.createAndAddChildJob(track.Move());
		}
	}

	IEnumerator NoReplay()
	{
		yield break;
	}

	public void AddTracks(Dictionary<long, Waypoint> waypoints)
	{
		if (waypoints == null)
			return;
		if (_tracks == null)
		{
			_tracks = new List<Track>();
		}

		// With no running replay, a job around an empty coroutine is created to host the new
		// tracks as children.
		if (_replayJob == null || !_replayJob.running)
		{
			_replayJob = new Job(NoReplay());
		}

		foreach (var pair in waypoints)
		{
			var duration = pair.Key - _time;
			// Waypoints not later than the last known time are skipped, so repeated or older keys
			// add nothing.
			if (duration <= 0)
			{
				continue;
			}
			_time = pair.Key;
			var track = new Track(pair, duration);
			_tracks.Add(track);
			_replayJob.createAndAddChildJob(track.Move());
		}

		if (!_replayJob.running)
		{
			_replayJob.start();
		}
	}

	public static Waypoint GetCurrentWaypoint()
	{
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			return new Waypoint(MonoSingleton<GameCamera>.get.transform.position,
				MonoSingleton<GameCamera>.get.heightControl.Percent,
				MonoSingleton<GameCamera>.get.transform.rotation,
				MonoSingleton<GameCamera>.get.viewControl.LookAngleTo);
		}
		else
		{
			// Returns null when no GameCamera exists.
			return null;
		}
	}
}
