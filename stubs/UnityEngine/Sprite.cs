// Stand-in for the Unity engine: Sprite, an image asset known by its name (no pixels).
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}
