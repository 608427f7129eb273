// Stand-in for UnityEngine.UI (Unity 4.6 API): the Image graphic, which keeps its colour and draws nothing.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }
}
