/*
 * Tracks a performance level from average FPS and exposes a bot limit and an animation limit for
 * each level; ObjectsPool also indexes its pool limits by this level. UpdateStatus moves one level
 * toward Low at once when FPS falls below 18, but moves toward High only after more than ten
 * readings in a row above 29. It does nothing until a map has been loaded for a while. The level
 * is saved to PlayerPrefs on quit or pause, and LoadLastPerformanceStatus restores it.
 */
using UnityEngine;

public class PerformanceMonitor : MonoSingleton<PerformanceMonitor>
{
    private const int HIGH_PERFORMANCE_ANIMATIONS       = int.MaxValue;
    private const int MEDIUM_PERFORMANCE_ANIMATIONS     = 5;
    private const int LOW_PERFORMANCE_ANIMATIONS        = 2;
    /// <summary>
    /// Raising the status means a higher number, i.e. lower quality.
    /// </summary>
    private const int FPS_TO_INCREASE_STATUS_LEVEL      = 18;
    private const int FPS_TO_DECREASE_STATUS_LEVEL      = 29;
    private const bool SHOW_MESSAGE                     = true;
    private const int PERF_DECREASE_COUNTER             = 10;
    private const int MIN_TIME_SCENE_ACTIVE_TO_START_UPDATING_PERFORMANCE = 10000;
		
    /// <summary>
    /// Indexed by status; e.g. Medium (1) allows 2 bots and 5 animations.
    /// </summary>
    private int[] BOTS_LIMIT                            = new int[] { 10, 2, 1 };
    private int[] ANIMATIONS_ALLOWED                    = new int[] { HIGH_PERFORMANCE_ANIMATIONS, MEDIUM_PERFORMANCE_ANIMATIONS, LOW_PERFORMANCE_ANIMATIONS};
        
    private int _currentStatus = PerformanceStatus.High;
	public Callback StatusChanged;
	private int _highPerfCounter;
    public bool ChangeStatusInUpdateStatus = true;
	public int MaxBots
	{
		get
		{
			return BOTS_LIMIT[CurrentStatus];
		}
	}
		
	public int AnimationsAllowedForCurrentPerformance
	{
		get
		{
			return ANIMATIONS_ALLOWED[CurrentStatus];
		}
	}

	public int CurrentStatus
	{
		get
		{ 
			return _currentStatus;
		}
		
		set
		{   
			// Setting the same value raises no StatusChanged.
			if (_currentStatus != value)
			{
				_currentStatus = value;
				OnStatusChanged();
            }
		}
	}
		
    private void OnStatusChanged()
	{
		if (StatusChanged != null)
			StatusChanged();
	}
		
	public void UpdateStatus(float averageFps)
	{
        if (!ChangeStatusInUpdateStatus)
            return;

        if (!App.isInstantinated || App.@get.IsSyncInProgress)
            return;
            
        MapView map = (MapView)App.@get.CityMapView ?? App.@get.BattleMapView;

        if (map == null || !map.Initialized || !SyncQueue.isInstantinated || SyncQueue.@get.serverTime - map.SceneLoadedTime < MIN_TIME_SCENE_ACTIVE_TO_START_UPDATING_PERFORMANCE)
            return;
            
        // Low-memory devices are held at Low whatever the FPS.
        if (DeviceFeatures.IsLowMemoryDevice)
        {
            if (CurrentStatus < PerformanceStatus.Low)
            {
                CurrentStatus                       = PerformanceStatus.Low;
                _highPerfCounter = 0;
            }
            return;
        }
                        
        if (averageFps > FPS_TO_DECREASE_STATUS_LEVEL && CurrentStatus > PerformanceStatus.High)
        {
            _highPerfCounter++;
            
            // Needs 11 consecutive readings above 29 FPS; any reading that isn't above 29 resets
            // the count.
            if (_highPerfCounter > PERF_DECREASE_COUNTER)
            {
                CurrentStatus = CurrentStatus - 1;
                fxLog.Debug(this, string.Format("Performance status decreased to {0}", CurrentStatus));
                _highPerfCounter = 0;
            }
        }
        else if (averageFps < FPS_TO_INCREASE_STATUS_LEVEL && CurrentStatus < PerformanceStatus.Low)
        {
            CurrentStatus = CurrentStatus + 1;
            fxLog.Debug(this, string.Format("Performance status increased to {0}", CurrentStatus));
            _highPerfCounter = 0;
        }
        else
        {
            _highPerfCounter = 0;
        }

	}

	public void LoadLastPerformanceStatus()
	{
		if ( PlayerPrefs.HasKey( "last_performance_status" ) )
		{
			// Writes the field directly, so StatusChanged is not raised.
			_currentStatus = PlayerPrefs.GetInt( "last_performance_status" );
		}
	}

	public void SaveLastPerformanceStatus()
	{
		PlayerPrefs.SetInt( "last_performance_status", CurrentStatus );
	}

    void OnApplicationQuit()
	{
		SaveLastPerformanceStatus();
	}

    void OnApplicationPause(bool pause)
	{
		if ( pause )
			SaveLastPerformanceStatus();
	}
}
