public class TimeEx : MonoSingleton<TimeEx>
{
	/// <summary>
	/// Static, so every instance shares one clock; realtimeSinceStartup keeps deltaTime independent
	/// of Time.timeScale.
	/// </summary>
	private static float _lastTime = 0, _currentDelta;

	public float deltaTime { get { return _currentDelta; } }

	/// <summary>
	/// Use this for initialization.
	/// </summary>
	private void Start()
	{
		_lastTime = UnityEngine.Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Update is called once per frame.
	/// </summary>
	private void Update()
	{
		// The first frame measures from Start, so it never uses the zero initial value.
		_currentDelta = UnityEngine.Time.realtimeSinceStartup - _lastTime;
		_lastTime = UnityEngine.Time.realtimeSinceStartup;
	}
}
