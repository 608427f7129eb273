/*
 * Refreshes the coloured text of registered label widgets about once per second of real time from
 * one shared coroutine job. The job starts when the first widget registers and ends by itself once
 * the list is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PureGUI;

public class SpriteTimerManager  
{
	public const float REFRESH_TIME = 1f;
	private Job _timerJob;
	private List<PureFXFLabelWidget> _spritesToRefresh = new List<PureFXFLabelWidget>();

	private static SpriteTimerManager _instance = null;

	public static SpriteTimerManager get 
	{
		get 
		{
			if (_instance == null) 
			{
				_instance = new SpriteTimerManager();
			}
			return _instance;
		}
	}

	public void RegisterSprite(PureFXFLabelWidget sprite) 
	{
		if (_spritesToRefresh.Contains (sprite))
		{
			return;
		}
		
		_spritesToRefresh.Add (sprite);
		// A count of 1 means the list was empty just before, so any earlier routine has ended or
		// is ending; BeginTimer kills it first.
		if (_spritesToRefresh.Count == 1) 
		{
			BeginTimer ();
		}
	}
	
	public void UnregisterSprite(PureFXFLabelWidget sprite) 
	{
		_spritesToRefresh.Remove (sprite);
	}

	public void BeginTimer()
	{
		StopTimer ();
		_timerJob = new Job(TimerRoutine());
	}

	IEnumerator TimerRoutine()
	{
		// Starting at 0 makes the first refresh happen on the first frame. After a refresh at 10.0
		// s, the next one runs on the first frame past 11.0 s.
		float startedAt = 0;
		// Checked every frame, so unregistering the last widget ends the routine on its next
		// frame.
		while (_spritesToRefresh.Count > 0)
		{
			if (Time.realtimeSinceStartup - startedAt > REFRESH_TIME) 
			{
				RefreshSprites();
				startedAt = Time.realtimeSinceStartup;
			}
			yield return null;
		}
	}

	private void RefreshSprites()
	{
		for (int i = 0; i < _spritesToRefresh.Count; i++) 
		{
			RefreshSprites(_spritesToRefresh[i]);
		}
	}

	private void RefreshSprites(PureFXFLabelWidget sprite)
	{
		sprite.RefreshTextWithColor();
	}

	public void StopTimer()
	{
		if(_timerJob == null)
			return;
		_timerJob.kill();
	}
}
