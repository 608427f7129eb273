/*
 * Debug overlay, drawn only while the static showWaypointHUD is true. It logs the current camera
 * waypoint and, with IsFlyBy, snaps FlyBy curves or plays the fly-by.
 */
using UnityEngine;

public class WaypointHUD : MonoSingleton<WaypointHUD>
{
	public static bool showWaypointHUD;

	public bool IsFlyBy = true;

	private int _width = 150;

	private int _height = 50;

	private int _top = 80;

	private int _left;

	private int _panelWidth;

	private void Awake()
	{
		// Layout scales to the screen. At 1920x1080: height 54, top 108, left 960 - 150 - 10 =
		// 800, so the first button ends 10 px left of centre.
		this._height = Screen.height / 20;
		this._top = Screen.height / 10;
		this._left = Screen.width / 2 - this._width - 10;
	}

	private void OnGUI()
	{
		if (!WaypointHUD.showWaypointHUD)
		{
			return;
		}
		if (GUI.Button(new Rect(this._left, this._top, this._width, this._height), "Snap waypoint"))
		{
			fxLog.Debug(this, string.Format("[Snap waypoint] {0}", CameraPlayer.GetCurrentWaypoint()));
		}
		if (this.IsFlyBy)
		{
			if (GUI.Button(new Rect(this._left + this._width + 20, this._top, this._width, this._height), "Snap animation curves"))
			{
				MonoSingleton<FlyBy>.get.SnapAnimationCurves();
			}
			if (GUI.Button(new Rect(this._left + this._width * 2 + 30, this._top, 100f, this._height), "Fly"))
			{
				MonoSingleton<FlyBy>.get.Play();
			}
		}
	}
}
