// Stand-in for the Unity engine: the end of a frame's rendering, where each live camera's object
// gets OnRenderImage(source, destination).
using System.Linq;

namespace UnityEngine
{
    internal static class RenderSystem
    {
        private static readonly RenderTexture source = new RenderTexture(), destination = new RenderTexture();

        internal static void RenderFrame()
        {
            foreach (Camera camera in Runtime.Live<Camera>().ToList()) Runtime.Send(camera.gameObject, "OnRenderImage", source, destination);
        }
    }
}
