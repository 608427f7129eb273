/*
 * Listens to the GameCamera raycast callback while enabled and raises OnMineralTouchCallback when
 * the cast ray hits this object's own collider.
 */
using UnityEngine;

public class ResourceBubble : MonoBehaviour {

    public delegate void MineralTouchDelegate();
    public MineralTouchDelegate OnMineralTouchCallback;

    private void OnEnable()
    {
        if (MonoSingleton<GameCamera>.isInstantinated) {
            MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitWithRayParamCallback += Touched;
        }
    }

    private void OnDisable()
    {
        if (MonoSingleton<GameCamera>.isInstantinated) {
            MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitWithRayParamCallback -= Touched;
        }
    }

    void Touched(Ray ray, float dist)
    {
        RaycastHit hit;
        // The hit test is limited to the distance passed by the raycast control.
        if (collider.Raycast(ray, out hit, dist)) {
            if (OnMineralTouchCallback != null)
                OnMineralTouchCallback();
        }
    }
}
