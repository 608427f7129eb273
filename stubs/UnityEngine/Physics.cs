// Stand-in for UnityEngine (Unity 4.6 API): Physics (there is no physics scene: a raycast finds nothing) and Collider.
namespace UnityEngine
{
    /// <summary>
    /// Every raycast here returns false with a default hit, unlike Unity, which tests against scene
    /// colliders.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; set; }
    }

    public class Collider : Component
    {
        public Bounds bounds { get; set; }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public sealed class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }
}
