// Stand-in for the Unity engine: Renderer. Reading material gives this renderer its own copy of
// the shared material on first access, as Unity does.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material shared;

        public Material material
        {
            get
            {
                if (shared != null && shared.owner != this) shared = new Material(shared) { owner = this };
                return shared;
            }
            set { shared = value; }
        }
    }
}
