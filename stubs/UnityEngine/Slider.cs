// Stand-in for the Unity engine: UI Slider, its value kept within minValue..maxValue.
namespace UnityEngine.UI
{
    public class Slider : Behaviour
    {
        private float rawValue;

        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public RectTransform fillRect { get; set; }

        public float value
        {
            get => System.Math.Min(System.Math.Max(rawValue, minValue), maxValue);
            set => rawValue = System.Math.Min(System.Math.Max(value, minValue), maxValue);
        }
    }
}
