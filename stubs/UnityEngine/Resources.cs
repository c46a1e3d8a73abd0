// Stand-in for the Unity engine: Resources, serving the assets the host side registered under a
// path.
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static T[] LoadAll<T>(string path) where T : Object =>
            Runtime.resources.TryGetValue(path, out var assets) ? assets.OfType<T>().ToArray() : new T[0];
    }
}
