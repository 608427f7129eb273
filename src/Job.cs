using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A coroutine that can be started, paused, resumed and killed from outside, run by JobManager. The body starts
/// one frame after start(), so the field a caller assigns the new job to is set before the body first runs.
/// When the body ends, the child jobs queued with createAndAddChildJob run one after another, and then
/// jobComplete fires: with false when the job ran to its end, with true when it was killed. A killed job
/// stops at its next resume, so jobComplete(true) comes after kill() returns, not inside it.
/// </summary>
public class Job
{
	public event Action<bool> jobComplete;

	bool _running;
	public bool running { get { return _running; } }

	bool _paused;
	public bool paused { get { return _paused; } }

	readonly IEnumerator _coroutine;
	bool _killed;
	// Each start() begins a new run; a run left over from before a kill() sees another number and stops.
	int _run;
	Queue<Job> _childJobs;
	Job _currentChild;

	public Job(IEnumerator coroutine) : this(coroutine, true)
	{
	}

	public Job(IEnumerator coroutine, bool start)
	{
		_coroutine = coroutine;
		if (start)
		{
			this.start();
		}
	}

	public static Job make(IEnumerator coroutine)
	{
		return new Job(coroutine);
	}

	public static Job make(IEnumerator coroutine, bool start)
	{
		return new Job(coroutine, start);
	}

	/// <summary>
	/// Starts the job; on a job that is already running it only resumes it if paused.
	/// </summary>
	public void start()
	{
		_paused = false;
		if (_running)
		{
			return;
		}

		// No JobManager is created any more once the application is quitting: the job then does not run.
		JobManager manager = JobManager.instance;
		if (manager == null)
		{
			return;
		}

		_running = true;
		_killed = false;
		_run++;
		manager.StartCoroutine(doWork(_run));
	}

	public void pause()
	{
		_paused = true;
	}

	public void unpause()
	{
		_paused = false;
	}

	public void kill()
	{
		if (_running)
		{
			_killed = true;
		}
		_running = false;
		_paused = false;

		if (_currentChild != null)
		{
			_currentChild.kill();
		}
	}

	/// <summary>
	/// kill() that leaves a trace in the log, for jobs whose killing is worth seeing.
	/// </summary>
	public void killWithDebug()
	{
		fxLog.Debug(this, "Killing job " + _coroutine + (_running ? " (running)" : " (not running)") + "\n" + Environment.StackTrace);
		kill();
	}

	/// <summary>
	/// Queues a coroutine to run after this job's own body (and the children queued before it).
	/// </summary>
	public Job createAndAddChildJob(IEnumerator coroutine)
	{
		Job child = new Job(coroutine, false);
		if (_childJobs == null)
		{
			_childJobs = new Queue<Job>();
		}
		_childJobs.Enqueue(child);
		return child;
	}

	/// <summary>
	/// Called before a job field is replaced by a new job: warns when the old job is still running, since
	/// it would go on running beside the new one.
	/// </summary>
	public static void debugCheckRunning(Job job, string name)
	{
		if (job != null && job.running)
		{
			fxLog.Warn("Job", "Job '" + name + "' is still running while a new one replaces it");
		}
	}

	IEnumerator doWork(int run)
	{
		yield return null;

		while (_running && _run == run)
		{
			if (_paused)
			{
				yield return null;
			}
			else if (_coroutine.MoveNext())
			{
				yield return _coroutine.Current;
			}
			else
			{
				while (_running && _run == run && _childJobs != null && _childJobs.Count > 0)
				{
					_currentChild = _childJobs.Dequeue();
					_currentChild._running = true;
					_currentChild._run++;
					yield return JobManager.instance.StartCoroutine(_currentChild.doWork(_currentChild._run));
					_currentChild = null;
				}

				if (_run == run)
				{
					_running = false;
				}
			}
		}

		// A run that a kill() and a new start() replaced ends quietly: the job is running again, and its
		// completion is reported by the new run.
		if (_run == run && jobComplete != null)
		{
			jobComplete(_killed);
		}
	}
}
