/*
 * Holds one scheduled action: its time At, plus a destination, a callback, a period, animation
 * flags and an optional RotateTo direction with its UseRotateTo switch. At is the only property
 * that can change after construction; the constructor sets all the others.
 */
using UnityEngine;

public class AIAction
{
    public AIAction(long at, Vector3 destination, CallbackL action, long period = 0, bool keepLastAnimationSpeed = false, bool checkAnimations = false, bool useRotateTo = false, Vector3 rotateTo = default(Vector3))
    {
        At = at;
        Destination = destination;
        Action = action;
        Period = period;
        KeepLastAnimationSpeed = keepLastAnimationSpeed;
        CheckAnimations = checkAnimations;
        UseRotateTo = useRotateTo;
        RotateTo = rotateTo;
    }

    public long At { get; set; }

    public Vector3 Destination { get; private set; }

    public CallbackL Action { get; private set; }

    public long Period { get; private set; }

    public bool UseRotateTo { get; private set; }

    public Vector3 RotateTo { get; private set; }

    public bool KeepLastAnimationSpeed { get; private set; }

    public bool CheckAnimations { get; private set; }
}
