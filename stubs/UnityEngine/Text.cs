// Stand-in for the Unity engine: legacy UI Text (state only, nothing is drawn).
namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text { get; set; } = "";
    }
}
