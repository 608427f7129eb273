/*
 * Makes an object drift randomly around the point where it stood when the asteroid camera mode was
 * first active. Each frame in that mode, Update records the start position once, picks a random
 * target inside a cube of half-width Interval around that start whenever no motion is running, and
 * then eases toward the target until it is close enough. Outside asteroid mode nothing moves and
 * no state changes, so the start position is taken from the first asteroid-mode frame.
 */
using UnityEngine;

public class AsteroidMotion : MonoBehaviour {

	public float Interval = 2;
	public float MotionSpeed = 0.055f;
	public float MotionStopDelta  = 0.25f;
	Vector3? _initialPosition;
	bool _motionRunning = false;
	Vector3?  _targetPosition;
	Transform _cachedTransform;


	void Awake()
	{
		_cachedTransform = transform;
	}

	void Update () 
	{
		if (MonoSingleton<GameCamera>.instance.GameCameraMode != GameCamera.CameraMode.Asteroids)
			return;

		RememberInitialPosition();
		SetNewTarget();
		MoveToTarget();
	}

	void MoveToTarget()
	{
		if (!_motionRunning)
		{
			return;
		}

		if (_initialPosition == null || _targetPosition == null)
			return;

		// Each frame the object moves a fraction of the remaining gap, which gives an ease-out.
		// With MotionSpeed 0.055 and a 0.016 s frame, the step is about 0.09% of the gap.
		_cachedTransform.position = 
			Vector3.Lerp(_cachedTransform.position, _targetPosition.Value, MotionSpeed * Time.smoothDeltaTime);

		var dx = _targetPosition.Value.x - _cachedTransform.position.x;
		var dy = _targetPosition.Value.y - _cachedTransform.position.y;
		var dz = _targetPosition.Value.z - _cachedTransform.position.z;
		// This is the squared distance, so MotionStopDelta is compared against a squared length. A
		// value of 0.25 stops the motion within 0.5 units of the target.
		var dist = dx*dx + dy*dy + dz*dz;

		if (dist <= MotionStopDelta)
		{
			_motionRunning = false;
		}
	}

	void SetNewTarget()
	{
		if (_motionRunning)
		{
			return;
		}

		if (_initialPosition == null)
			return;
		
		var initPos = _initialPosition.Value;
		Vector3 targetPosition;
		targetPosition.x = Random.Range(initPos.x - Interval, initPos.x + Interval);
		targetPosition.y = Random.Range(initPos.y - Interval, initPos.y + Interval);
		targetPosition.z = Random.Range(initPos.z - Interval, initPos.z + Interval);
		_targetPosition = targetPosition;

		_motionRunning = true;
	}

	void RememberInitialPosition()
	{
		if (_initialPosition == null)
		{
			_initialPosition = _cachedTransform.position;
			// The target starts equal to the start position, and _motionRunning is still false.
			// SetNewTarget, called later in the same frame, therefore replaces it right away with
			// a random point.
			_targetPosition = _initialPosition.Value;
		}
	}
}
