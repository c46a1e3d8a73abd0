// Stand-in for the Unity engine: Graphics.Blit. No renderer is rebuilt, so no pixels are copied.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest)
        {
        }

        public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
        {
        }
    }
}
