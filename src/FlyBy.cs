/*
 * Drives the camera from nine parallel animation curves and plays a fly-by cutscene. On Awake the
 * curves are loaded from a JSON resource. Each waypoint is spread across the curves at one shared
 * time in milliseconds; GetWaypoint evaluates them back into a Waypoint, and ToTime hands it to
 * Track to place the camera. SnapAnimationCurves writes the curves back in the same JSON shape.
 * Init loads a cutscene prefab that Play, Stop and Clear act on, and CameraZoomIn runs a Job that
 * eases the camera height percent.
 */
using System;
using Pathfinding.Serialization.JsonFx;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class FlyBy : MonoSingleton<FlyBy> {
	
	const int NUMBER_OF_CURVES			 = 9;
	const float HEIGHT					 = 2.5f;
	/// <summary>
	/// The curves are indexed in this order: position x, y, z; rotation x, y, z, w; percent; angle.
	/// InsertWaypoint, Reinit and GetWaypoint all depend on that order.
	/// </summary>
	public List<AnimationCurve> Curves;
	Job _flyBy;
	/// <summary>
	/// The time of the last key on Curves[0], in milliseconds, set while the curves load. Fly uses
	/// it as its duration.
	/// </summary>
	long time;
	/// <summary>
	/// The key time for the next SnapWaypoint. It starts at 0 and grows by 2000 ms per snap.
	/// </summary>
	float step = 0;
	CinemaDirector.Cutscene	_flyByScene;
	CutsceneController      _controller;
	/// <summary>
	/// The largest elapsed time in seconds that Fly has seen so far.
	/// </summary>
	float					_validTime;
	Job						_moveJob;
	bool					_canBeStopped = true;

	public Callback	ZoomInCompleted;

	/// <summary>
	/// The Time.time value from the previous DeltaTime call.
	/// </summary>
	float 					_time;
	
	void Awake() {
		CreateCameraAnimationCurves();
	}
	
	/**
	 * @param time Current time on animation curve where key is inserted or modified.
	 **/
	public void InsertWaypoint (float time, Waypoint w) {
		InsertOrMoveKey(Curves[0], time, w.Position.x);
		InsertOrMoveKey(Curves[1], time, w.Position.y);
		InsertOrMoveKey(Curves[2], time, w.Position.z);
		InsertOrMoveKey(Curves[3], time, w.Rotation.x);
		InsertOrMoveKey(Curves[4], time, w.Rotation.y);
		InsertOrMoveKey(Curves[5], time, w.Rotation.z);
		InsertOrMoveKey(Curves[6], time, w.Rotation.w);
		InsertOrMoveKey(Curves[7], time, w.Percent);
		InsertOrMoveKey(Curves[8], time, w.Angle);
	}
	
	void InsertOrMoveKey (AnimationCurve curve, float time, float value) {
		// A key is reused only when its time is exactly equal. Otherwise a new key is added, and
		// AddKey's return gives its index.
		int index = getIndex (curve, time);
		if (index == -1)
			index = curve.AddKey (time, value);
		// The value is written through MoveKey on a copy, so an existing key keeps its tangents.
		Keyframe kf = curve [index];
		kf.value = value;
		curve.MoveKey (index, kf);
	}
	
	int getIndex (AnimationCurve curve, float time) {
		for (int i = 0; i < curve.length; i++) {
			Keyframe kf = curve [i];
			if (kf.time == time)
				return i;
		}
		return -1;
	}
	
	/// <summary>
	/// Removes at most one key per curve, the one whose time matches exactly. Curves with no such
	/// key stay unchanged.
	/// </summary>
	public void DeleteKey (float time) {
		foreach (AnimationCurve curve in Curves) {
			for (int i = 0; i < curve.length; i++) {
				Keyframe kf = curve [i];
				if (kf.time == time) {
					curve.RemoveKey (i);
					break;
				}
			}
		}
	}
	
	public void SnapWaypoint (Waypoint w) {
		InsertWaypoint (step, w);
		step += 2000;
	}
	
	public float StartTime {
		get {
			if (Curves == null)
				return 0;
			// Because the search starts at 0, the result is never above 0. For example, first keys
			// at 500 and 800 give 0. EndTime likewise never goes below 0.
			float min = 0;
			foreach(AnimationCurve c in Curves)  {
				if (c.length > 0) {
					float t = c [0].time;
					min = Mathf.Min(t, min);
				}
			}
			return min;
		}
	}
	
	public float EndTime {
		get {
			if (Curves == null)
				return 0;
			float max = 0;
			foreach(AnimationCurve c in Curves)  
				if (c.length > 0) {
					float t = c [c.length - 1].time;
					max = Mathf.Max(t, max);
				}
			return max;
		}
	}
	
	long GetTime () {
		// Requires Curves[0] to hold at least one key.
		return (long)Curves [0] [Curves [0].length - 1].time;
	}
	
	void CreateCameraAnimationCurves () {
		TextAsset data = Resources.Load ("Waypoints") as TextAsset;
		Curves curves = JsonReader.Deserialize<Curves> (data.text);
		Curves = new List<AnimationCurve>();
		foreach(List<CKeyFrame> ckeysList in curves.list) {
			AnimationCurve curve = new AnimationCurve ();
			// ClampForever holds the first or last value outside the key range, so times past the
			// end keep the final pose.
			curve.preWrapMode = WrapMode.ClampForever;
			curve.postWrapMode = WrapMode.ClampForever;
			Curves.Add(curve);
			foreach(CKeyFrame c in ckeysList) {
				curve.AddKey (new Keyframe () {
					time = c.time,
					value = c.val,
					inTangent = c.inTangent,
					outTangent = c.outTangent,
					tangentMode = c.tangentMode
				});
				time = GetTime ();
			}
		}
		// Evaluating at 1 ms places the camera at the start pose as soon as the curves load.
		Waypoint targetWaypoint = GetWaypoint(1);
		Track.SetCameraToTheTargetPosition(targetWaypoint);
	}
	
	/// <summary>
	/// Replaces each curve with two equal keys, at 0 and at time. The current camera waypoint is
	/// then held still over that span.
	/// </summary>
	public void Reinit (float time) {
		Waypoint w = CameraPlayer.GetCurrentWaypoint ();
		
		InitCurve(Curves[0], time, w.Position.x);
		InitCurve(Curves[1], time, w.Position.y);
		InitCurve(Curves[2], time, w.Position.z);
		InitCurve(Curves[3], time, w.Rotation.x);
		InitCurve(Curves[4], time, w.Rotation.y);
		InitCurve(Curves[5], time, w.Rotation.z);
		InitCurve(Curves[6], time, w.Rotation.w);
		InitCurve(Curves[7], time, w.Percent);
		InitCurve(Curves[8], time, w.Angle);
	}
	
	void InitCurve (AnimationCurve curve, float time, float value) {
		// Removing from the end keeps the indices still to be removed valid.
		for (int i = curve.length - 1; i >= 0; i--)
			curve.RemoveKey (i);
		curve.AddKey (0, value);
		curve.AddKey (time, value);
	}
	
	public bool Initialized ()
	{
		return _controller != null && _controller.initialized;
	}

	public void Init () {
		if (_flyByScene == null) { 
			// The prefab loads only while _flyByScene is null, which holds until Clear resets it.
			string path = "Cutscenes/" + (Feature.Intro() ? "Intro" : "FlyBy");
			UnityEngine.Object cutscene = Resources.Load(path);
			if (cutscene != null) {
				GameObject root = Instantiate(cutscene) as GameObject;
				_controller = root.GetComponent<CutsceneController>();
				_flyByScene = root.GetComponent<CinemaDirector.Cutscene>();
				if (_flyByScene == null)
					_flyByScene = root.GetComponentInChildren<CinemaDirector.Cutscene>();
				fxLog.Warn(this, "Scene Inited");
			}
		} 
	}

	public void Clear () {
		// The fields are reset only when an object tagged Intro is found. Only then can a later
		// Init load the prefab again.
		GameObject intro = GameObject.FindGameObjectWithTag("Intro");
		if (intro != null)
		{
			UnityEngine.Object.Destroy(intro);
			_flyByScene = null;
			_controller = null;
		}
	}
	
	public void Play () {
		fxLog.Warn(this, "Scene play");
		if (_flyByScene != null)
			_flyByScene.Play();
	}
	
	public void Stop () {
		if (_flyByScene != null)
			_flyByScene.Skip();
	}
	
	public bool Playing {
		get {
			return _flyByScene != null && _flyByScene.State == CinemaDirector.Cutscene.CutsceneState.Playing;
		}	
	}
	
	IEnumerator Fly() {
		_validTime = 0;
		if (!GameCamera.isInstantinated) yield break;
		float startTime = Time.time;
		float targetTime = startTime + time / 1000;
		while (Time.time < targetTime) {
			float t = Time.time - startTime;
			// Elapsed seconds are kept as a running maximum and passed to ToTime as seconds.
			if (t >= _validTime)
				_validTime = t;
			ToTime (_validTime);		
			yield return null;
		}
	}
	
	public void ToTime (float time, bool isMilliseconds = false) {
		// Seconds become the milliseconds that keys use: ToTime(1.5) evaluates at 1500. With
		// isMilliseconds set, the value passes through unchanged, and the cast to long drops any
		// fraction.
		float delta = isMilliseconds ? time : 1000 * time;
		Waypoint w = GetWaypoint ((long)delta);
		Track.SetCameraToTheTargetPosition (w);
	}
	
	Waypoint GetWaypoint(long t) {
		Vector3 p = new Vector3(Curves[0].Evaluate (t), Curves[1].Evaluate (t), Curves[2].Evaluate (t));
		Quaternion r = new Quaternion(Curves[3].Evaluate (t), Curves[4].Evaluate(t), Curves[5].Evaluate(t), Curves[6].Evaluate(t));
		float percent = Curves[7].Evaluate(t);
		float angle = Curves[8].Evaluate(t);
		return new Waypoint(p,  percent, r, angle);
	}
	
	
	/// <summary>
	/// The output has the shape CreateCameraAnimationCurves reads, one key list per curve in index
	/// order.
	/// </summary>
	public string SnapAnimationCurves() {
		Curves curves = new Curves ();
		curves.list = new List<List<CKeyFrame>> ();
		foreach(AnimationCurve curve in Curves) {
			List<CKeyFrame> ckey = new List<CKeyFrame> ();
			curves.list.Add(ckey);
			for (int j = 0; j < curve.length; j++) {
				Keyframe kf = curve [j];
				CKeyFrame c = new CKeyFrame () {
					time = kf.time,
					val = kf.value,
					inTangent = kf.inTangent,
					outTangent = kf.outTangent,
					tangentMode = kf.tangentMode
				};
				ckey.Add (c);
			}
		}
		string waypoints = JsonWriter.Serialize (curves);
		return waypoints;
	}

	public void CameraZoomIn(Vector3 from, int endPercent = 0, bool useStartPoint = false, int startPoint = 0)
	{
		// Rotation, height and view angle are reset before the camera is moved to from.
		GameCamera.get.rotationControl.CameraToDefaultRotation();
		GameCamera.get.heightControl.CameraToDefaultHeight();
		GameCamera.get.viewControl.CameraToDefaultAngle();
		GameCamera.get.dragControl.Position = from;
		// An endPercent of 0 selects the configured default. The start uses the configured percent
		// unless useStartPoint is set.
		if (endPercent == 0) endPercent = ConfigConstants.height_end_percent;
		Move(endPercent, ConfigConstants.flyby_time, (useStartPoint) ? startPoint : ConfigConstants.height_start_percent);
	}

	void Move(int endPercent, float time, int startPoint)
	{
		_canBeStopped = true;
		// In battle the camera stays locked for the whole move, and Complete unlocks it.
		if (App.isInstantinated  && App.get.AppState == AppState.Battle) {
			GameCamera.get.LockCamera();
			_canBeStopped = false;
		}

		// Complete is unsubscribed before the kill, so a replaced move neither unlocks the camera
		// nor raises ZoomInCompleted.
		if (_moveJob != null && _moveJob.running==true) {
			_moveJob.jobComplete -= Complete;
			_moveJob.kill();
		}
		_moveJob      = new Job(MoveRoutine(endPercent, time, startPoint), false);
		_moveJob.jobComplete += Complete;
		_moveJob.start();
	}

	/// <summary>
	/// Runs whether the job finished or was killed; the killed flag is ignored.
	/// </summary>
	void Complete(bool killed) {
		GameCamera.get.UnlockCamera();
		if (ZoomInCompleted != null)
			ZoomInCompleted();
	}

	IEnumerator MoveRoutine(int endPercent, float interval, int startPointParam)
	{
		if (!GameCamera.isInstantinated) yield break;
		while(!Config.get.ConfigLoaded) yield return null;

		float progressTime = 0;
		float startAt = Time.time;
		_time = Time.time;
		// A percent becomes a height fraction. For example, 50 with a scaleFactor of 2 gives 50 /
		// 2 / 100 = 0.25.
		float startPoint = startPointParam / GameCamera.get.heightControl.scaleFactor / 100.0f;
		float endPoint = endPercent / GameCamera.get.heightControl.scaleFactor / 100.0f;
		// The camera animates only at high performance once the tutorial is complete. Otherwise
		// the height jumps straight to endPoint.
		bool movement = PerformanceMonitor.get.CurrentStatus == PerformanceStatus.High
			&& ClassSingleton<LibModel>.get.TutorialCompleted();
		if (movement)
		while (Time.time - startAt < interval) {
			// frac is measured before this frame's delta is added, so the first frame starts at
			// startPoint.
			float frac = Mathf.Clamp01(time == 0 ? 1 : progressTime / interval);
			progressTime += DeltaTime();
			// A quadratic ease-in-out slows the move at both ends.
			frac = Easing.EaseInOut(frac, EasingType.Quadratic);
			GameCamera.get.heightControl.Percent = Mathf.Lerp(startPoint, endPoint, frac);
			yield return null;
		} else {
			GameCamera.get.heightControl.Percent = endPoint;
		}
	}
	
	public void KillMove()
	{
		JobHelper.kill_job(_moveJob);
	}
	
	/// <summary>
	/// Returns the seconds since the last call. MoveRoutine seeds _time so that the first delta
	/// counts from the move's start.
	/// </summary>
	float DeltaTime() {
		float delta = Time.time - _time;
		_time = Time.time;
		return delta;
	}
}

/// <summary>
/// The JSON shape for the curves: one inner list of keys per curve.
/// </summary>
public class Curves
{
	public List<List<CKeyFrame>> list;
}

/// <summary>
/// Holds the Keyframe fields as plain members so the JSON reader and writer can handle them.
/// </summary>
public class CKeyFrame
{
	public float time;
	public float val;
	public float inTangent;
	public float outTangent;
	public int tangentMode;
}
