/*
 * Raises VisibleChanged each time the collider's bounds move into or out of the GameCamera's main
 * frustum planes.
 */
using UnityEngine;

public class RendererVisibilityObserver : MonoBehaviour
{
    private Bounds m_objectBounds;
    public CallbackB VisibleChanged;
    private bool _visible;
    private void OnEnable()
    {
        Collider meshCollider = gameObject.GetComponent<Collider>();
        // The bounds are read once on enable, and LateUpdate tests this copy.
        m_objectBounds = meshCollider.bounds;
    }

    private void SetVisible(bool in_visible)
    {
        // Fires only on a change. _visible starts false, so an object that is hidden from the
        // start raises nothing.
        if(_visible != in_visible)
        {
            _visible = in_visible;
            OnVisibleChanged();
        }
    }

    private void OnVisibleChanged()
    {
        if(VisibleChanged != null)
            VisibleChanged(_visible);
    }

    void LateUpdate()
    {
        SetVisible(GeometryUtility.TestPlanesAABB(MonoSingleton<GameCamera>.instance.viewControl.СurrentMainCameraFrustumPlanes, m_objectBounds));
    }
}
