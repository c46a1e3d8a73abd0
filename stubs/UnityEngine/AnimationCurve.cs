// Stand-in for the Unity engine: AnimationCurve, as made by EaseInOut (keys with flat tangents).
namespace UnityEngine
{
    public class AnimationCurve
    {
        private float[] times = new float[0];
        private float[] values = new float[0];

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { times = new[] { timeStart, timeEnd }, values = new[] { valueStart, valueEnd } };
        }

        // Hermite interpolation with zero tangents (smoothstep) between keys; clamped outside them; 0 with no keys.
        public float Evaluate(float time)
        {
            if (times.Length == 0)
            {
                return 0f;
            }
            if (time <= times[0])
            {
                return values[0];
            }
            for (int i = 0; i + 1 < times.Length; i++)
            {
                if (time < times[i + 1])
                {
                    float s = (time - times[i]) / (times[i + 1] - times[i]);
                    return values[i] + (values[i + 1] - values[i]) * s * s * (3f - 2f * s);
                }
            }
            return values[values.Length - 1];
        }
    }
}
