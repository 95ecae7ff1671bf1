// Stand-in for Unity's uGUI graphics (Graphic, Image) and Canvas: they keep their values and draw nothing.
namespace UnityEngine.UI
{
    public abstract class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public class Image : Graphic
    {
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
    }
}
