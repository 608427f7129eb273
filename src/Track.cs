/*
 * Animates the game camera toward one Waypoint from the pose it has when Move starts, timed by
 * server time. Move is a coroutine that ends, and sets Finished, once the time since
 * CameraPlayer.startTime passes the waypoint's key. SetCameraToTheTargetPosition snaps the camera
 * there at once instead.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class Track
{
    private readonly long _interval;
    private readonly Waypoint _target;

    private float _frac;
    private bool _finished;
    private long _targetTime;
    private long _time;

    /// <summary>
    /// The pair's key is the target time measured from CameraPlayer.startTime, and interval is how
    /// long the blend takes.
    /// </summary>
    public Track(KeyValuePair<long, Waypoint> point, long interval)
    {
        _target = point.Value;
        _interval = interval;
        _targetTime = point.Key;
    }

    public bool Finished
    {
        get { return _finished; }
    }

    private long TimeFromStart()
    {
        return SyncQueue.get.serverTime - CameraPlayer.startTime;
    }

    public IEnumerator Move()
    {
        if (!SyncQueue.isInstantinated)
            yield break;

        var progressTime = 0L;
        var startPosition = GameCamera.get.transform.position;
        var startRotation = GameCamera.get.transform.rotation;
        var startPercent = GameCamera.get.heightControl.Percent;
        var startAngle = GameCamera.get.viewControl.LookAngle;
        // Statuses above medium (low performance) step to the target and the rest ease quadratically.
        var easing = PerformanceMonitor.get.CurrentStatus > QualitySetting.medium ? EasingType.Step : EasingType.Quadratic;

        _time = SyncQueue.get.serverTime;

        while (SyncQueue.isInstantinated && TimeFromStart() <= _targetTime)
        {
            // Progress is read before this frame's delta is added, so the first frame uses 0. With
            // an interval of 1000 and 250 elapsed, the fraction is 0.25 before easing. An interval
            // of 0 jumps straight to the target, and the Lerp calls clamp any fraction past 1.
            _frac = _interval == 0 ? 1 : progressTime / (float)_interval;
            progressTime += DeltaTime();
            _frac = Easing.EaseInOut(_frac, easing);

            GameCamera.get.dragControl.Position = Vector3.Lerp(startPosition, _target.Position, _frac);
            GameCamera.get.rotationControl.Rotation = Quaternion.Lerp(startRotation, _target.Rotation, _frac);
            GameCamera.get.heightControl.Percent = Mathf.Lerp(startPercent, _target.Percent, _frac);
            GameCamera.get.viewControl.Angle = Mathf.Lerp(startAngle, _target.Angle, _frac);

            yield return null;
        }

        _finished = true;
    }

    public static void SetCameraToTheTargetPosition(Waypoint target)
    {
        if (target == null)
            return;
        
        if (GameCamera.isInstantinated)
        {
            GameCamera.get.dragControl.Position = target.Position;
            GameCamera.get.rotationControl.Rotation = target.Rotation;
            GameCamera.get.heightControl.Percent = target.Percent;
            GameCamera.get.viewControl.Angle = target.Angle;
        }
    }

    /// <summary>
    /// Server time since the previous call, counted from the value taken when Move began.
    /// </summary>
    private long DeltaTime()
    {
        var delta = SyncQueue.get.serverTime - _time;
        _time = SyncQueue.get.serverTime;
        return delta;
    }
}
