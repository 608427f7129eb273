/*
 * Moves an object toward a destination along a sine arc that peaks at Height, and hands off to the
 * linear base movement when the destination is above Height. Calculate turns the frame time into
 * milliseconds for GetNewPosition. GetNewPosition moves the horizontal position by the share of
 * the remaining time that this frame covers, and sets the height from overall progress. The first
 * call of a move captures the start height and the total duration, so Reset has to run before the
 * next move.
 */
using UnityEngine;

public class ParabolicMovementAlgorithm : LinearMovementAlgorithm
{
	public float Height = 3f;
	private long _lastAt;
	private float _totalTime;
	private float _initialHeight;

	public ParabolicMovementAlgorithm()
	{
	}

	public override void Reset()
	{
		_totalTime = 0f;
		_initialHeight = 0f;
		_lastAt = 0L;
	}

	public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo)
	{
		float delta = 0f;
		if(_lastAt == 0)
		{
			delta = Time.deltaTime * 1000;
		}
		else
		{
			delta = MonoSingleton<SyncQueue>.get.serverTime - _lastAt;
		}
		position = GetNewPosition(at, destination, position, delta, ref rotation);
		CalculationResult.Vector = position;
		CalculationResult.Quaternion = rotation;
		return CalculationResult; 
	}
	
	protected override Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
	{
		if (destination.y > this.Height)
		{
			return base.GetNewPosition(at, destination, position, delta_time, ref rotation);
		}
		// This is the milliseconds left until the arrival time at, plus this frame's delta. It is
		// at most delta_time exactly when at is not later than the server time, and then the
		// object snaps to the destination.
		float delta_timeToTarget = at - MonoSingleton<SyncQueue>.get.serverTime + delta_time;
		Vector3 velocity;
		if (delta_timeToTarget <= delta_time)
		{
			return destination;
		}
		else
		{
			Vector3 oldPosition = position;

			// A zero means no start height has been captured yet. An object that really starts at
			// height zero therefore captures it again on each call, which gives the same value.
			if (_initialHeight == 0)
			{
				_initialHeight = position.y;
			}
			
			// Setting y to the destination's height makes velocity purely horizontal. The height
			// is set separately from the arc below.
			position.y = destination.y;
			velocity = destination - position;
			float stepRate = delta_time / delta_timeToTarget;
			
			if (_totalTime == 0)
			{
				_totalTime = delta_timeToTarget;
			}

			if (_totalTime == 0)
			{
				_totalTime = 1;
			}
			
			float height = this.Height - _initialHeight;
			// Progress runs from 0 to 1 over the captured total time. For example, with Height 3
			// and a start height of 1, halfway gives 1 + 2 * sin(pi/2) = 3, the peak, and both
			// ends give the start height.
			float delta = Mathf.Clamp01((this._totalTime - delta_timeToTarget) / this._totalTime);
			float parabolaHeight = height * Mathf.Sin(Mathf.PI * delta);
			
			if (stepRate >= 1)
			{
				return destination;
			}
			else
			{
				position += velocity * stepRate;
			}

			position.y = parabolaHeight + _initialHeight;

			Vector3 delta_vector = position - oldPosition;
			if(delta_vector != Vector3.zero)
			{
				// The object faces along this frame's actual displacement, including the vertical
				// part, so it tilts up while rising and down while falling.
				rotation =  Quaternion.LookRotation(delta_vector);
			}
		}
		return position;
	}
}
