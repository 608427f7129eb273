/*
 * Moves an object in two legs: for the first 60 percent of the time it heads for a waypoint above
 * the start at five times the destination's height, then for the destination. A tracked
 * _expectedPosition moves toward the current target by the share of the remaining time this frame
 * covers. The returned position is eased toward _expectedPosition by that same share. Reset clears
 * the waypoint and timing so that the next call captures new ones.
 */
using UnityEngine;

public class QubicRootMovementAlgorithm : ModelMovementAlgorithm
{
	private const float HALF_WAY = 0.6f;

	private const float HEIGHT_MULTIPLIER = 5f;

	private long _lastAt;

	private float _totalTime;

	private bool _inited;

	private Vector3 _heightVector = Vector3.zero;

	private Vector3 _expectedPosition = Vector3.zero;

	public override void Reset()
	{
		_totalTime = 0f;
		_inited = false;
		_lastAt = 0L;
		_heightVector = Vector3.zero;
	}

	public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo)
	{
		float delta = 0f;
		if (_lastAt == 0L)
		{
			delta = Time.deltaTime * 1000f;
		}
		else
		{
			delta = MonoSingleton<SyncQueue>.get.serverTime - this._lastAt;
		}
		position = GetNewPosition(at, destination, position, delta, ref rotation);
		CalculationResult.Vector = position;
		CalculationResult.Quaternion = rotation;
		return CalculationResult;
	}

	private Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
	{
		// This is the milliseconds left until at, plus this frame's delta. When at is not later
		// than the server time, the object snaps to the destination.
		float delta_timeToTarget = at - MonoSingleton<SyncQueue>.get.serverTime + delta_time;
		if (delta_timeToTarget <= delta_time)
		{
			return destination;
		}
		if (!_inited)
		{
			_inited = true;
			_heightVector = position;
			// For example, a destination at height 2 puts the waypoint at height 10, directly
			// above the start.
			_heightVector.y = destination.y * 5f;
			_expectedPosition = position;
		}
		if (_totalTime == 0f)
		{
			_totalTime = delta_timeToTarget;
		}
		if (_totalTime == 0f)
		{
			_totalTime = 1f;
		}
		// For example, with 1000 ms in total and 500 left, progress is 0.5, which is below
		// HALF_WAY, so the target is still the waypoint.
		float delta = Mathf.Clamp01((_totalTime - delta_timeToTarget) / _totalTime);
		if (delta < HALF_WAY)
		{
			destination = _heightVector;
		}
		float stepRate = delta_time / delta_timeToTarget;
		if (stepRate >= 1f)
		{
			return destination;
		}
		Vector3 velocity = destination - this._expectedPosition;
		this._expectedPosition += velocity * stepRate;
		if (destination != position)
		{
			// The object faces its current target, the waypoint or the destination, from the
			// position passed in.
			rotation = Quaternion.LookRotation(destination - position);
		}
		position = Vector3.Lerp(position, this._expectedPosition, stepRate);
		return position;
	}
}
