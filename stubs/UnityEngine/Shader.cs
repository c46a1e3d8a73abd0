// Stand-in for the Unity engine: Shader, known by its name only, so a Material can be made.
namespace UnityEngine
{
    public sealed class Shader : Object
    {
        public static Shader Find(string name) => new Shader { name = name };
    }
}
