/*
 * Plays a camera move that lifts the game camera 25 units straight up while turning it 90 degrees
 * around Y, eased over a given interval. Start runs the Away coroutine as a Job. When the job
 * completes or is killed, JobComplete restores camera controls and unlocks the camera. Before
 * animating, Away locks the camera, slows scrolling, raises the far clip to 1000, and turns off
 * the drag, limit, rotation and height controls.
 */
using System.Collections;
using UnityEngine;

public class FlyAwayFromAsteroid
{
	private const float ANGLE = 90;
	private const bool TARGET_ON_ZERO = false;
	private const float HEIGHT_UNDER_ASTEROID = 25;

	private Job _awayJob;
	private float INTERVAL = 3;

	public void Start(float interval)
	{                                                           
		fxLog.Warn(this, "Start away");

		INTERVAL = interval;
		_awayJob = new Job(Away(), false);
		_awayJob.jobComplete += JobComplete;
		_awayJob.start();
	}

	public void Stop()
	{                                                                
		if (_awayJob == null)
		{ return; }
		_awayJob.kill();
	}

	private void JobComplete(bool killed)
	{
		if (_awayJob != null
		    && _awayJob.running)
		{
			_awayJob.kill();
		}

		EnableCameraControls(true);
		GameCamera.get.UnlockCamera();
	}

	private IEnumerator Away()
	{     
		yield return null;

		// Выключение камеры.
		GameCamera.get.LockCamera();
		EnableCameraControls(false);
		GameCamera.get.viewControl.SetTargetAngle(10);
		yield return new WaitForSeconds(.3f);

		// View control stays on for 0.3 s after the target angle is set, then is turned off before
		// the direct camera writes below. EnableCameraControls always turns it back on.
		GameCamera.get.viewControl.enabled = false;

		Vector3 startPosition = GameCamera.get.transform.position;
		float startRotationY = GameCamera.get.transform.eulerAngles.y;

		float targetRotationY = startRotationY + ANGLE;

		// От астероида на #HEIGHT_UNDER_ASTEROID единиц вверх.
		Vector3 targetPosition = startPosition + new Vector3(0, HEIGHT_UNDER_ASTEROID, 0);

		float progressTime = 0;
		float targetTime = Time.time + INTERVAL;

		while (Time.time < targetTime)
		{   
			// frac is computed before progressTime advances, so the first frame uses 0. With
			// INTERVAL = 3 and 1 s elapsed, frac is 1/3 before easing. A zero interval jumps
			// straight to 1.
			float frac = INTERVAL == 0f ? 1 : progressTime / INTERVAL;
			progressTime += Time.deltaTime;
			frac = Easing.EaseInOut(frac, EasingType.Sine);

			GameCamera.get.transform.position = Vector3.Lerp(startPosition, targetPosition, frac);

			// LerpAngle interpolates along the shorter arc, which for a 90-degree turn is exactly
			// the intended rotation.
			float _lerpY = Mathf.LerpAngle(startRotationY, targetRotationY, frac);

			GameCamera.get.transform.eulerAngles = new Vector3(GameCamera.get.transform.eulerAngles.x, _lerpY, GameCamera.get.transform.eulerAngles.z);

			yield return null;
		}
	}

	private void EnableCameraControls(bool enable)
	{
		// View control is enabled in both cases. The other values switch between normal (scroll 7,
		// lerp 5, far clip 100) and flight (2, 3, 1000).
		GameCamera.get.viewControl.enabled = true;
		GameCamera.get.viewControl.CameraScrollSpeed = enable ? 7 : 2;
		GameCamera.get.viewControl.CameraScrollLerpSpeed = enable ? 5 : 3;
		GameCamera.get.viewControl.SetFarClipForFrontSceneCameras(enable ? 100 : 1000);
		GameCamera.get.dragControl.enabled = enable;
		GameCamera.get.limitControl.enabled = enable;
		GameCamera.get.rotationControl.enabled = enable;
		GameCamera.get.heightControl.enabled = enable;
	}
}
