/*
 * While enabled, and if the GameCamera singleton exists, listens for camera raycasts. Each ray is
 * cast again through physics, and OnTouchCallback fires only when the nearest hit is this object's
 * collider, so covered objects do not react.
 */
using UnityEngine;

public class ObjColliderScript : MonoBehaviour 
{
	public Callback OnTouchCallback;

	void OnEnable()
	{
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitWithRayParamCallback += Touched;
        }
	}

	void OnDisable()
	{
        if (MonoSingleton<GameCamera>.isInstantinated)
        {
            MonoSingleton<GameCamera>.get.raycastControl.OnRaycastHitWithRayParamCallback -= Touched;
        }
	}

	private void Touched(Ray ray, float dist)
	{
		RaycastHit Hit;
		if (Physics.Raycast(ray.origin, ray.direction, out Hit))
		{
			if((Hit.collider == collider) && (OnTouchCallback != null))
			{
				OnTouchCallback();
			}
		}
	}
}
