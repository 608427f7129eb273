/*
 * Moves a model toward its destination the same way as LinearMovementAlgorithm, while turning it
 * smoothly to face a target. The target is RotateTo when useRotateTo is set, and the destination
 * otherwise. On the first Calculate after Reset, FindNewRotation compares the target direction
 * with the current heading and, if the turn is large enough, starts a timed slerp to the target
 * rotation. Later calls advance that turn by the elapsed time, add an optional banking roll, and
 * can slow forward motion during sharp turns.
 */
using UnityEngine;

public class LinearRotationMovementAlgorithm : ModelMovementAlgorithm
{
    private long _lastAt;
    private bool _useRollRotation;
    private float _rollAmplitudeCoeff;
    private bool _isRotatingNow;
    private float _currentRotationTime;
    private float _currentRotationTimeEnd;
    private float _rotationAmplitude;
    private float _currentRollAmplitude;
    private Quaternion _startRotation;
    private Quaternion _endRotation;
    private Vector3 _lastTargetDirectionVec;
    /// <summary>
    /// Duration in milliseconds of every turn, whatever its angle; the default is 1000.
    /// </summary>
    private float _rotation180Time = 1000f;
    private bool _needFindRotation = true;

    private static float MAX_ROLL_ROTATION_DEGREES = 90f;
    private static float ROTATION_EPSILON = 0.02f;

    public float Rotation180Time
    {
        get { return _rotation180Time; }
        set { _rotation180Time = value; }
    }

    public bool UseRollRotation
    {
        get { return _useRollRotation; }
        set { _useRollRotation = value; }
    }

    public float RollAmplitudeCoeff
    {
        get { return _rollAmplitudeCoeff; }
        set { _rollAmplitudeCoeff = value; }
    }

    public override VectorQuaternionPair Calculate(long at, Vector3 destination, Vector3 position, Quaternion rotation, bool useRotateTo, Vector3 rotateTo)
    {
        float deltaTime;
        if (_lastAt == 0L)
        {
            deltaTime = Time.deltaTime * 1000f;
        }
        else
        {
            deltaTime = MonoSingleton<SyncQueue>.@get.serverTime - _lastAt;
        }
        Vector3 lookTarget = useRotateTo ? rotateTo : destination;
        // The target is chosen only once per action. Until Reset, later changes of destination or
        // RotateTo start no new turn.
        if (_needFindRotation)
        {
            FindNewRotation(lookTarget, position, rotation);
            _needFindRotation = false;
        }
        // Outside a turn, the incoming rotation is returned unchanged, so the model keeps its
        // heading while it moves.
        Quaternion resultRotation = rotation;
        float positionMultiplier = 1f;
        if (_isRotatingNow)
        {
            _currentRotationTime += deltaTime;
            if (_currentRotationTime < _currentRotationTimeEnd)
            {
                // The cubic ease-out puts most of the turn early: at half the turn time, the
                // rotation is 87.5% complete.
                float linearProgress = _currentRotationTime / _currentRotationTimeEnd;
                float easedProgress = QubicInverse(linearProgress);
                resultRotation = Quaternion.Slerp(_startRotation, _endRotation, easedProgress);
                if (_useRollRotation)
                {
                    // The roll is zero at the start and end of the turn. It peaks just over a
                    // third of the way through, at about 0.47 of its amplitude, so a full reversal
                    // with coefficient 1 banks by roughly 42 degrees.
                    float rollFactor = easedProgress * InverseLinear(linearProgress);
                    resultRotation *= Quaternion.AngleAxis(_currentRollAmplitude * rollFactor, Vector3.forward);
                    // With roll enabled, turns of more than 90 degrees slow forward motion. With
                    // amplitude 1, the step is scaled by 0.5 at the start of the turn and rises to
                    // 1 as the turn completes.
                    if (_rotationAmplitude > 0.5f)
                    {
                        positionMultiplier = (_rotationAmplitude + easedProgress) / (_rotationAmplitude + 1f);
                    }
                }
            }
            else
            {
                resultRotation = _endRotation;
                _isRotatingNow = false;
            }
        }
        if (position != destination)
        {
            position = GetNewPosition(at, destination, position, deltaTime, positionMultiplier);
        }
        _lastAt = MonoSingleton<SyncQueue>.@get.serverTime;
        CalculationResult.Vector = position;
        CalculationResult.Quaternion = resultRotation;
        return CalculationResult;
    }

    /// <summary>
    /// Uses the same time-proportional step as LinearMovementAlgorithm, scaled by in_position_mul
    /// and leaving rotation unchanged.
    /// </summary>
    private Vector3 GetNewPosition(long at, Vector3 destination, Vector3 position, float delta_time, float in_position_mul)
    {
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
        position += distance * (fraction * in_position_mul);
        return position;
    }

    /// <summary>
    /// The last target direction is kept, so a new target pointing nearly the same way as before
    /// starts no turn.
    /// </summary>
    public override void Reset()
    {
        _lastAt = 0L;
        _needFindRotation = true;
    }

    private void FindNewRotation(Vector3 in_destination, Vector3 in_position, Quaternion in_rotation)
    {
        Vector3 targetDirection = in_destination - in_position;
        targetDirection.Normalize();
        // A target at the current position gives no direction, so no turn is started.
        if (targetDirection == Vector3.zero)
        {
            return;
        }
        // The last direction starts at zero, so the first target always counts as new. After that,
        // a target within about 11 degrees of the previous one (1 − cos ≤ 0.02) is ignored.
        float directionChange = 1f - Vector3.Dot(targetDirection, _lastTargetDirectionVec);
        if (directionChange > ROTATION_EPSILON)
        {
            _lastTargetDirectionVec = targetDirection;
        }
        else
        {
            return;
        }
        Vector3 currentForward = in_rotation * Vector3.forward;
        currentForward.Normalize();
        // Maps the angle to the range 0 to 1: 0 when already facing the target, 0.5 at 90 degrees
        // and 1 for a full reversal. Below 0.02, no turn is started.
        _rotationAmplitude = (1f - Vector3.Dot(targetDirection, currentForward)) * 0.5f;
        if (_rotationAmplitude < ROTATION_EPSILON)
        {
            _currentRotationTimeEnd = 0f;
            _isRotatingNow = false;
        }
        else
        {
            _isRotatingNow = true;
            _startRotation = in_rotation;
            _endRotation = Quaternion.LookRotation(targetDirection);
            _currentRotationTime = 0f;
            _currentRotationTimeEnd = _rotation180Time;
            if (_useRollRotation)
            {
                Vector3 turnAxis = Vector3.Cross(targetDirection, currentForward);
                // The sign of the cross product's vertical component tells which way the model
                // turns, and so which way it banks.
                float rollSign = Vector3.Dot(turnAxis, Vector3.up);
                if (rollSign > 0f)
                {
                    rollSign = 1f;
                }
                else
                {
                    rollSign = -1f;
                }
                _currentRollAmplitude = _rotationAmplitude * MAX_ROLL_ROTATION_DEGREES * rollSign * _rollAmplitudeCoeff;
            }
        }
    }

    private float QubicInverse(float in_value)
    {
        float inverse = 1f - in_value;
        return 1f - inverse * inverse * inverse;
    }

    private float InverseLinear(float in_value)
    {
        return 1f - in_value;
    }
}
