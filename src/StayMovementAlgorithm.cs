/// <summary>
/// Keeps an object in place: it returns the given position and rotation unchanged and ignores the
/// destination, the time and the rotate-to inputs.
/// </summary>
public class StayMovementAlgorithm : ModelMovementAlgorithm
{
	public override VectorQuaternionPair Calculate(long at, UnityEngine.Vector3 destination, UnityEngine.Vector3 position,
		                                               UnityEngine.Quaternion rotation, bool useRotateTo, UnityEngine.Vector3 rotateTo)
	{
		CalculationResult.Vector = position;
		CalculationResult.Quaternion = rotation;
		return CalculationResult;
	}
}
