/*
 * Moves a model in a straight line so that it reaches its destination at the action time, and
 * turns it to face the rest of the path. Calculate measures the step since its previous call, and
 * GetNewPosition advances the model by the matching share of the remaining distance.
 */
using UnityEngine;

public class LinearMovementAlgorithm : ModelMovementAlgorithm
{
    private long _lastAt;

    public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo)
    {
        float deltaTime;
        // After Reset, the first step uses the frame duration in milliseconds; later steps use the
        // server time elapsed since the previous call.
        if (_lastAt == 0L)
        {
            deltaTime = Time.deltaTime * 1000f;
        }
        else
        {
            deltaTime = MonoSingleton<SyncQueue>.@get.serverTime - _lastAt;
        }
        position = GetNewPosition(at, destination, position, deltaTime, ref rotation);
        _lastAt = MonoSingleton<SyncQueue>.@get.serverTime;
        CalculationResult.Vector = position;
        CalculationResult.Quaternion = rotation;
        return CalculationResult;
    }

    protected virtual Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, ref Quaternion rotation)
    {
        // Example: with the action due 300 ms ahead and a 100 ms step, timeLeft is 400, so the
        // model covers a quarter of the remaining distance. Once the due time has passed, it snaps
        // to the destination.
        float timeLeft = at - MonoSingleton<SyncQueue>.@get.serverTime + delta_time;
        if (timeLeft <= delta_time)
        {
            return destination;
        }
        Vector3 distance = destination - position;
        float fraction = delta_time / timeLeft;
        if (fraction >= 1f)
        {
            return destination;
        }
        position += distance * fraction;
        if (destination != position)
        {
            rotation = Quaternion.LookRotation(destination - position);
        }
        return position;
    }

    public override void Reset()
    {
        _lastAt = 0L;
    }
}
