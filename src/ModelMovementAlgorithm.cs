/*
 * Base for movement steps: Calculate returns the next position and rotation toward a destination,
 * and Reset clears per-move state.
 */
using UnityEngine;

public abstract class ModelMovementAlgorithm {
	protected VectorQuaternionPair CalculationResult;
	abstract public VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position,Quaternion rotation, bool useRotateTo, Vector3 rotateTo);

	public Vector3 StartPoint {
		get;
		set;
	}

	public virtual void Reset()
	{
	}
}
