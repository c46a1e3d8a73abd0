// Stand-in for the Unity engine: UI Image (state only, nothing is drawn).
namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }
}
