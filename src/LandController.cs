/*
 * In builder mode, turns a camera raycast callback into mineral or uranium info popups. Update
 * keeps trying to attach Touched to the camera's raycast event until the camera and its raycast
 * control exist. Touched then re-casts the ray itself to find which land object was hit.
 */
using UnityEngine;

public class LandController : MonoBehaviour
{
    public float DistanceHitIncreaseCoef;

    /// <summary>
    /// Set once the handler is attached, so the per-frame Update calls never add Touched to the
    /// event a second time.
    /// </summary>
    private bool _subscribedToRaycastHit;
    
    #region PRIVATE
    
    private void SubscribeToRaycastHit()
    {
        if (_subscribedToRaycastHit)
        {
            return;
        }

        if (GameCamera.isInstantinated && GameCamera.@get.raycastControl != null)
        {
            GameCamera.@get.raycastControl.OnRaycastHitWithRayParamCallback += Touched;
            _subscribedToRaycastHit = true;
        }
    }

    #endregion



    #region UNITY

    private void Update()
    {
        SubscribeToRaycastHit();
    }    

    private void Touched(Ray ray, float dist)
    {
        if (App.@get.AppState != AppState.Builder)
        {
            return;
        }

        MainBuilderTool mainBuilderTool = App.@get.CityMapView != null ? App.@get.CityMapView.ActiveTool as MainBuilderTool : null;

        // Skipped while a child tool is open, so popups come only from the main builder tool
        // itself.
        if (mainBuilderTool == null || mainBuilderTool.ChildTool != null)
        {
            return;
        }

        RaycastHit hit;
        // The callback's distance is scaled by DistanceHitIncreaseCoef; e.g. a coefficient of 1.5
        // and a dist of 20 casts 30 units.
        if (Physics.Raycast(ray, out hit, DistanceHitIncreaseCoef * dist)
            && hit.collider != null
            && (hit.collider.gameObject.tag == "LandMineral" || hit.collider.gameObject.tag == "LandUranium"))
        {
            mainBuilderTool.OnClickedForPopupHandler(
                hit.collider.gameObject.tag == "LandMineral"
                ? FormResources.GetMineralsInfoPopupParams()
                : FormResources.GetUraniumInfoPopupParams());
        }
    }

    #endregion
}
