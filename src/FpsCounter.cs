using UnityEngine;

/// <summary>
/// Frame-rate counter for debug builds. Besides the frames it sums, per second, the path-finder's work: the
/// nodes it processed (AddCounter) and the time it took (Add). When FPSEnabled is set, each second's figures
/// go to the log.
/// </summary>
public class FpsCounter : MonoSingleton<FpsCounter>
{
	const float INTERVAL = 1f;

	public static bool FPSEnabled = false;

	static int _counter;
	static float _time;

	int _frames;
	float _intervalStart;

	/// <summary>
	/// Adds processed path-finder nodes to this second's count.
	/// </summary>
	public static void AddCounter(int count)
	{
		_counter += count;
	}

	/// <summary>
	/// Adds seconds spent in path finding to this second's total.
	/// </summary>
	public static void Add(float seconds)
	{
		_time += seconds;
	}

	/// <summary>
	/// Starts a new measuring interval from now.
	/// </summary>
	public void Init()
	{
		_frames = 0;
		_counter = 0;
		_time = 0f;
		_intervalStart = Time.realtimeSinceStartup;
	}

	void Update()
	{
		_frames++;
		float elapsed = Time.realtimeSinceStartup - _intervalStart;
		if (elapsed < INTERVAL)
		{
			return;
		}

		if (FPSEnabled)
		{
			fxLog.Debug(this, string.Format("FPS: {0:F1}, path nodes: {1}, path time: {2:F3} s", _frames / elapsed, _counter, _time));
		}
		Init();
	}
}
