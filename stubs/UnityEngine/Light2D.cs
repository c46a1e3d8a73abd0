// Stand-in for the Unity engine (URP): Light2D, state only.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// Setting these fields lights nothing, unlike URP's Light2D, which lights 2D sprites.
    /// </summary>
    public class Light2D : Behaviour
    {
        public enum LightType { Parametric, Freeform, Sprite, Point, Global }

        public LightType lightType = LightType.Point;
        public float intensity = 1f;
        public Color color = Color.white;
        public float falloffIntensity = 0.5f;
        public float pointLightInnerRadius;
        public float pointLightOuterRadius = 1f;
    }
}
