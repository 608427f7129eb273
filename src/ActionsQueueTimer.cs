/*
 * Runs a single one-shot countdown in real time. ResetTimer starts or lengthens it, and a
 * coroutine polls every frame until the deadline passes, then calls TimerCallback with true;
 * KillTimer stops it early.
 */
using System.Collections;
using UnityEngine;

public class ActionsQueueTimer : MonoSingleton<ActionsQueueTimer>
{
	public CallbackB TimerCallback;

	private Job _timeJob;

	private int _waitTime;

	private float _lastTimer;

	private void OnTimer()
	{
		if (TimerCallback != null)
		{
			TimerCallback(true);
		}
	}

	public void KillTimer()
	{
		if (_timeJob != null)
		{
			_timeJob.kill();
		}
	}

	public bool TimerIsActive()
	{
		return _timeJob != null && _timeJob.running;
	}

	public void ResetTimer(int seconds)
	{
		// The timer is only ever lengthened: with 7 seconds left, ResetTimer(5) keeps the current
		// deadline, while ResetTimer(8) restarts the countdown at 8.
		if (_timeJob != null && _timeJob.running)
		{
			float timeLeft = _waitTime + _lastTimer - Time.realtimeSinceStartup;
			if (timeLeft >= seconds)
			{
				return;
			}
		}
		KillTimer();
		_waitTime = seconds;
		Job.debugCheckRunning(_timeJob, "timer");
		_lastTimer = Time.realtimeSinceStartup;
		_timeJob = new Job(TimerRoutine());
	}

	private IEnumerator TimerRoutine()
	{
		while (Time.realtimeSinceStartup < _waitTime + _lastTimer)
		{
			yield return null;
		}
		OnTimer();
	}
}
