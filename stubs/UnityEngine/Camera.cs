// Stand-in for the Unity engine: Camera. State only; RenderSystem calls OnRenderImage on its object.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
    }
}
