// Stand-in for UnityEngine.EventSystems (Unity 4.6 API): the namespace that the code imports; nothing in it is used.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
