/*
 * Eases the game camera toward either a fixed point or a Transform by running Watch as a Job
 * coroutine. Each frame it lerps part of the way toward the target and applies the result through
 * the drag control's limit-checked setter. SetTarget stops any running follow before storing new
 * settings, and StartWatching starts one only if none is active. A non-persistent follow ends on
 * the first touch via the drag control's touch callback, while a persistent one pauses while
 * touches are down.
 */
using UnityEngine;
using System.Collections;

public class TargetWatcher : MonoSingleton<TargetWatcher>
{
    public const float DEFAULT_SPEED = 0.75f;

    Transform _cameraTransform;
    Job _job;
    public bool _persistent;

    float _speed = DEFAULT_SPEED;

    bool _targetIsTransform = false;

    Vector3 _targetPosition;
    Transform _target;
    public Transform Target
    {
        get
        {
            return _target;
        }
        private set
        {
            this._target = value;
        }
    }

    IEnumerator Watch()
    {
        Vector3 target = _targetPosition;
        while (Application.isPlaying)
        {
            if (_targetIsTransform)
            {
                // If the Transform is destroyed, the last known position keeps being used.
                if (Target != null)
                {
                    target = Target.position;
                }
            }

            if (_persistent && TouchControl.get.touchCount > 0)
            {
                yield return null;
                continue;
            }

            // Lerping by speed times deltaTime approaches exponentially: at 0.75 and 60 fps each
            // frame covers 1.25% of the remaining distance.
            Vector3 pos = Vector3.Lerp(_cameraTransform.position,
                                       target,
                                       _speed * Time.deltaTime);
            pos.y = 0;
		    GameCamera.get.dragControl.SetPositionWithinLimit(pos);
            yield return null;
        }
        Stop();
    }

    void Awake()
    {
        if (GameCamera.isInstantinated)
        {
            _cameraTransform = GameCamera.get.transform;
        }
    }

    void AnyTouchHandler()
    {
        Stop();        
    }

    public void ResetTarget()
    {
        SetTarget(null);
    }

    public void SetTarget(Transform target, bool shouldStart = true, bool persistent = false, float speed = DEFAULT_SPEED)
    {
        Stop();
        _persistent = persistent;
        _speed = speed;

        Target = target;
        _targetIsTransform = true;

        // A null target leaves nothing running, since any earlier follow was already stopped
        // above.
        if (Target == null)
        {
            return;
        }

        if (shouldStart)
        {
            StartWatching();
        }
    }

    public void SetTarget(Vector3 position, bool shouldStart = true, bool persistent = false,float speed = DEFAULT_SPEED)
    {
        Stop();
        _persistent = persistent;
        _speed = speed;
        _targetPosition = position;
        _targetIsTransform = false;
        if (shouldStart)
        {
            StartWatching();
        }
    }

    // Not named Start, so the engine does not begin a follow on its own when the component starts.
    void StartWatching()
    {
        if (_job == null)
        {
            if (!_persistent)
            {
                GameCamera.get.dragControl.OnAnyTouchCallback += AnyTouchHandler;
            }
            _job = new Job(Watch());
        }
    }

    public void Stop()
    {
        // Unsubscribing, killing and clearing the persistent flag happen only for a job still
        // running, so calling Stop when idle does nothing.
        if ((_job != null) && (_job.running == true))
        {
            if (GameCamera.isInstantinated)
            {
                GameCamera.get.dragControl.OnAnyTouchCallback -= AnyTouchHandler;
            }
            _job.kill();
            _job = null;
            _persistent = false;
        }
    }
}
