/*
 * Pushes pixelSize into the material's _PixelSize property and blits each rendered image through
 * it, copying the image unchanged when no material is set, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PixelationEffect : MonoBehaviour
{
    public Material pixelationMaterial; // Material to apply pixelation
    [Range(1, 64)] public float pixelSize = 8f; // Pixel size

    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        if (pixelationMaterial != null)
        {
            pixelationMaterial.SetFloat("_PixelSize", pixelSize);
            Graphics.Blit(src, dest, pixelationMaterial);
        }
        else
        {
            Graphics.Blit(src, dest);
        }
    }
}
