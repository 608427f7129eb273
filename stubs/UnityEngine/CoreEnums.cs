// Stand-in for UnityEngine (Unity 4.6 API): small enums of the core (Space, WrapMode, SendMessageOptions, PrimitiveType).
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }
}
