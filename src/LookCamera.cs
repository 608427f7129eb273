using UnityEngine;

/// <summary>
/// Optional camera helper on the game camera: once enabled with a target it keeps the camera
/// turned towards that object until the target is gone.
/// </summary>
public class LookCamera : MonoBehaviour
{
    private GameObject _target;

    public void Enable(GameObject target)
    {
        _target = target;
        enabled = target != null;
    }

    private void LateUpdate()
    {
        if (_target == null)
        {
            enabled = false;
            return;
        }
        transform.LookAt(_target.transform);
    }
}
