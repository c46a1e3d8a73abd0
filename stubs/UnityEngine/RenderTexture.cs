// Stand-in for the Unity engine: RenderTexture, an image target with no pixels.
namespace UnityEngine
{
    public class RenderTexture : Object
    {
    }
}
