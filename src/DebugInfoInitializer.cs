/*
 * Watches the first touch and invokes OpenFormCallback for a horizontal drag that starts near the
 * left edge. It does nothing until Init is called.
 */
using UnityEngine;

public class DebugInfoInitializer : MonoBehaviour
{
    public Callback OpenFormCallback;

    private float _delta = 0f;
    private bool _hold = false;

    private bool _inited = false;

    Vector3 _clickPosition = Vector3.zero;
    float _xLimitForDebugPanel = 50f;
    float _previousPosition = float.Epsilon;
    float _movedPosition = float.Epsilon;
    float _deltaToOpenForm = 50f;

    void Update()
    {
        if (!_inited)
            return;

        _hold = MonoSingleton<TouchControl>.get.touchCount != 0;

        if (MonoSingleton<TouchControl>.get.touchCount > 0)
        {
            var info = MonoSingleton<TouchControl>.get.firstTouch.Value;
            if (info.phase == TouchControl.Phase.Began)
            {
                _clickPosition = info.position;
                _previousPosition = _clickPosition.x;
                _movedPosition = _previousPosition;
            }
            // Only touches that began at x ≤ 50 count, and distance is measured from the start
            // point. For example, a touch that starts at x = 30 and moves to x = 85 gives |30 −
            // 85| = 55 ≥ 50, so the callback fires. It fires again on each further Moved frame
            // while the distance stays at least 50.
            if(_clickPosition.x <= _xLimitForDebugPanel && info.phase == TouchControl.Phase.Moved)
            {
                _movedPosition = info.position.x;

                if (Mathf.Abs(_previousPosition - _movedPosition) >= _deltaToOpenForm)
                {
                    if (OpenFormCallback != null)
                        OpenFormCallback();
                }
            }
            if (info.phase == TouchControl.Phase.Ended)
            {
                _clickPosition = info.position;
                _previousPosition = _clickPosition.x;
                _movedPosition = _previousPosition;
            }
        }
    }

    internal void Init()
    {
        _inited = true;
    }
}
