using PureGUI;
using UnityEngine;

/// <summary>
/// Renders one GUI object into a render texture of the object's size, so the texture can be shown
/// on a plain sprite instead of the object (squad badges, tutorial texts). A render texture is lost
/// with the graphics device; with a restore callback the object is made again, rendered anew and
/// destroyed.
/// </summary>
public class RenderedToTextureObject
{
    private const int RTT_DEPTH = 24;
    private const int DEFAULT_SIZE = 64;

    private RenderTexture _rtt;
    private RTT_POT_RENDER_TYPE _potType = RTT_POT_RENDER_TYPE.POT_NONE;
    private RestoreGameObjectCallback _restoreCallback;

    public RenderedToTextureObject()
    {
    }

    /// <summary>
    /// POT_TEXTURE_OBJECT_PERFECT_PIXEL makes the texture a power of two on each side, large enough
    /// for the object pixel for pixel; POT_NONE keeps the object's own size.
    /// </summary>
    public void SetRTT_POT_Type(RTT_POT_RENDER_TYPE type)
    {
        _potType = type;
    }

    public void SetRestoreCallback(RestoreGameObjectCallback callback)
    {
        _restoreCallback = callback;
    }

    public RenderTexture GetRTT()
    {
        return _rtt;
    }

    public void ReleaseRTT()
    {
        if (_rtt != null)
        {
            _rtt.Release();
            Object.Destroy(_rtt);
            _rtt = null;
        }
    }

    public void RenderGameObjectToTexture(GameObject target)
    {
        if (target == null)
        {
            return;
        }

        int width = DEFAULT_SIZE;
        int height = DEFAULT_SIZE;
        PureTransform pureTransform = target.GetComponent<PureTransform>();
        if (pureTransform != null && pureTransform.Width > 0f && pureTransform.Height > 0f)
        {
            width = Mathf.CeilToInt(pureTransform.Width);
            height = Mathf.CeilToInt(pureTransform.Height);
        }
        if (_potType == RTT_POT_RENDER_TYPE.POT_TEXTURE_OBJECT_PERFECT_PIXEL)
        {
            width = NextPowerOfTwo(width);
            height = NextPowerOfTwo(height);
        }

        // A texture of another size is replaced; one of the same size is reused.
        if (_rtt != null && (_rtt.width != width || _rtt.height != height))
        {
            ReleaseRTT();
        }
        if (_rtt == null)
        {
            _rtt = new RenderTexture(width, height, RTT_DEPTH, RenderTextureFormat.ARGB32);
        }
        if (!_rtt.IsCreated())
        {
            _rtt.Create();
        }

        // A camera of its own, on the object's layer and framing its size, draws it into the texture once.
        GameObject cameraObject = new GameObject("RTT_Camera");
        cameraObject.transform.position = target.transform.position - Vector3.forward * 10f;
        Camera rttCamera = cameraObject.AddComponent<Camera>();
        rttCamera.orthographic = true;
        rttCamera.orthographicSize = height / 2f;
        rttCamera.cullingMask = 1 << target.layer;
        rttCamera.clearFlags = CameraClearFlags.Color;
        rttCamera.targetTexture = _rtt;
        rttCamera.Render();
        rttCamera.targetTexture = null;
        Object.Destroy(cameraObject);
    }

    private static int NextPowerOfTwo(int value)
    {
        int result = 1;
        while (result < value)
        {
            result <<= 1;
        }
        return result;
    }

    /// <summary>
    /// Called after the device was lost: remakes the object with the restore callback, renders it
    /// into the texture again and destroys it. Without a callback there is nothing to restore.
    /// </summary>
    public void RestoreRTTAndDestroyRenderedObject()
    {
        if (_restoreCallback == null)
        {
            return;
        }
        GameObject target = _restoreCallback();
        if (target == null)
        {
            return;
        }
        RenderGameObjectToTexture(target);
        Object.Destroy(target);
    }
}
