// Stand-in for UnityEngine.UI (Unity 4.6 API): the Image graphic, which keeps its colour and draws nothing.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }
}
