/*
 * Records the game camera's waypoints into a dictionary keyed by server time since the start, for
 * later playback. A Job polls CameraPlayer each frame and stores a waypoint once the camera has
 * kept an equal waypoint for more than 500 server-time units. Stop adds the final pose.
 * Near-identical waypoints in a row are collapsed, so each still stretch leaves at most two
 * entries.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class WaypointTracker
{
    private const float PositionTolerance = 2f;
    private const float heightTolerance = 0.1f;
    private const float angleTolerance = 10f;
    private const float rotationTolerance = 15f;
    private Dictionary<long, Waypoint> _waypoints;
    private long _startTime;
    private bool _stationary;
    private Job _job;
    private KeyValuePair<long, Waypoint> _lastSavedWaypoint;

    /// <summary>
    /// A reference taken earlier from GetWaypoints is cleared here and then gets no new entries,
    /// because TrackCameraWaypoints installs a new dictionary.
    /// </summary>
    public void Start(long startTime = 0)
    {
        _startTime = startTime;

        if (_waypoints == null)
            _waypoints = new Dictionary<long, Waypoint>();
        else
            _waypoints.Clear();

        _job = new Job(TrackCameraWaypoints());
    }

    /// <summary>
    /// Acts only while the job is running. Pushing before the kill stores the pose the camera ended
    /// on.
    /// </summary>
    public void Stop()
    {
        if (_job != null && _job.running)
        {
            var waypoint = CameraPlayer.GetCurrentWaypoint();

            if (waypoint != null)
                PushWaypoint(waypoint);

            _job.kill();
        }
    }
    private IEnumerator TrackCameraWaypoints()
    {
        if (!SyncQueue.isInstantinated)
            yield break;

        _stationary = false;
        _waypoints = new Dictionary<long, Waypoint>();

        var previousTime = SyncQueue.get.serverTime;
        var waypoint = CameraPlayer.GetCurrentWaypoint();

        if (waypoint == null)
            yield break;

        var previousWaypoint = waypoint;

        PushWaypoint(waypoint);

        yield return null;

        while (waypoint != null)
        {
            waypoint = CameraPlayer.GetCurrentWaypoint();

            if (waypoint == null)
                yield break;

            if (SyncQueue.isInstantinated && SyncQueue.get.serverTime > previousTime + 500)
            {
                PushWaypoint(waypoint);
                previousTime = SyncQueue.get.serverTime;
                previousWaypoint = waypoint;
                yield return null;
            }

            // Any change resets the timer, so nothing is pushed while the camera moves. For
            // example, if the camera settles at 1000, the push comes on the first frame after 1500
            // and then after every further 500 while it stays still.
            if (!waypoint.Equals(previousWaypoint) && SyncQueue.isInstantinated)
            {
                previousTime = SyncQueue.get.serverTime;
                previousWaypoint = waypoint;
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// True only when all four differences from the last saved waypoint are under their tolerances:
    /// distance 2, rotation 15 degrees, height percent 0.1 and view angle 10.
    /// </summary>
    private bool IsSmallDifference(Waypoint waypoint)
    {
        var positionDistance = Vector3.Magnitude(_lastSavedWaypoint.Value.Position - waypoint.Position);
        var positionIsStationary = positionDistance < PositionTolerance;
        var rotationAngle = Quaternion.Angle(_lastSavedWaypoint.Value.Rotation, waypoint.Rotation);
        var rotationIsStationary = rotationAngle < rotationTolerance;
        var heightDistance = Mathf.Abs(_lastSavedWaypoint.Value.Percent - waypoint.Percent);
        var heightIsStationary = heightDistance < heightTolerance;
        var angleDistance = Mathf.Abs(_lastSavedWaypoint.Value.Angle - waypoint.Angle);
        var angleIsStationart = angleDistance < angleTolerance;

        return positionIsStationary && rotationIsStationary && heightIsStationary && angleIsStationart;
    }

    private void PushWaypoint(Waypoint waypoint)
    {
        if (!SyncQueue.isInstantinated)
            return;

        // Keys are clamped at 0, so several early pushes map to key 0.
        var time = SyncQueue.get.serverTime - _startTime - 500;//0.5 - запас на синхронизацию
        
        if (time < 0)
            time = 0;

        if (_waypoints.Count > 0)
        {
            // The first near-identical push only marks the camera as stationary. Later ones remove
            // the previous entry and re-add the last saved waypoint at the new time. For example,
            // A at 0 followed by near-equal B at 500 and C at 1000 leaves A@0 and B@1000.
            if(IsSmallDifference(waypoint))
            {
                if (_stationary)
                {
                    _waypoints.Remove(_lastSavedWaypoint.Key);
                    waypoint = _lastSavedWaypoint.Value;
                }
                else
                {
                    _stationary = true;
                }
            }
            else
            {
                _stationary = false;
            }
        }

        // A push whose key already exists is dropped, and the last saved waypoint stays as it was.
        if(!_waypoints.ContainsKey(time))
        {
            _waypoints.Add(time, waypoint);
            _lastSavedWaypoint = new KeyValuePair<long, Waypoint>(time, waypoint);
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy.
    /// </summary>
    public Dictionary<long, Waypoint> GetWaypoints()
    {
        return _waypoints;
    }
}
