/*
 * Moves an object along a sine arc from m_startPos to the destination, lifting it m_amplitude
 * above the straight line at the midpoint. Reset stamps the start time from the server clock. Each
 * Calculate sets the end time to at and advances an internal clock by the frame's milliseconds.
 * GetNewPosition turns the elapsed share of the planned time into the arc parameter t. m_startPos
 * is not set here, so it must be assigned before a move begins.
 */
using UnityEngine;

public class ParabolicMovementAlgorithmNew : LinearMovementAlgorithm
{
	public Vector3 m_startPos;
	public float m_amplitude = 10.25f;
	
	private long _lastAt;
	private long m_startTime;
	private long m_endTime;
	private long m_currentTime;

	public override void Reset()
	{
		_lastAt = 0;
		m_startTime = MonoSingleton<SyncQueue>.get.serverTime;
		m_currentTime = m_startTime;
	}

	public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo)
	{
		m_endTime = at;

		float delta = 0f;
		if(_lastAt == 0)
		{
			delta = Time.deltaTime * 1000;
		}
		else
		{
			delta = MonoSingleton<SyncQueue>.get.serverTime - _lastAt;
		}
		_lastAt = MonoSingleton<SyncQueue>.get.serverTime;
		// The internal clock advances by frame deltas rather than reading the server time
		// directly. The arc progress therefore follows accumulated frame time.
		m_currentTime += (long)delta;
		position = GetNewPosition(at, destination, position, delta, ref rotation);
		CalculationResult.Vector = position;
		CalculationResult.Quaternion = rotation;
		return CalculationResult; 
	}
	
	protected override Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
	{
		long testpart = m_endTime - m_startTime;
		long part = m_currentTime - m_startTime;
		float t = 0;
		// t is elapsed time over planned time, held at 1 once the internal clock passes the end.
		// For example, 500 of 1000 ms gives t = 0.5 and the full amplitude of lift.
		if(part <= testpart)
		{
			t = (float)part / testpart;
		}
		else
		{
			t = 1;
		}
		Vector3 endP = destination;
		Vector3 newPos = Vector3.Lerp(m_startPos, endP, t);
		float delta = Mathf.Sin(Mathf.PI * t);
		newPos.y += delta * m_amplitude;

		// The rotation faces from the position passed in to the new point, so the object looks
		// along its arc.
		Vector3 delta_vector = newPos - position;
		if(delta_vector != Vector3.zero)
		{
			delta_vector.Normalize();
			rotation =  Quaternion.LookRotation(delta_vector);
		}
		return newPos;
	}
}
