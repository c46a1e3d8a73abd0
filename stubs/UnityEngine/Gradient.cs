// Stand-in for the Unity engine: Gradient with its colour and alpha keys.
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        // A new gradient is opaque white, as in Unity.
        private GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = (GradientColorKey[])colorKeys.Clone();
            this.alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            System.Array.Sort(this.colorKeys, (p, q) => p.time.CompareTo(q.time));
            System.Array.Sort(this.alphaKeys, (p, q) => p.time.CompareTo(q.time));
        }

        // Blends linearly between the keys around time; before the first or after the last key, that key's value.
        public Color Evaluate(float time)
        {
            var (ci, cj, ct) = Around(System.Array.ConvertAll(colorKeys, k => k.time), time);
            var (ai, aj, at) = Around(System.Array.ConvertAll(alphaKeys, k => k.time), time);
            Color c = Color.Lerp(colorKeys[ci].color, colorKeys[cj].color, ct);
            c.a = Mathf.Lerp(alphaKeys[ai].alpha, alphaKeys[aj].alpha, at);
            return c;
        }

        // The keys on each side of time and how far time lies between them (0 to 1).
        private static (int, int, float) Around(float[] times, float time)
        {
            int i = 0;
            while (i + 1 < times.Length && time >= times[i + 1]) i++;
            if (time <= times[i] || i + 1 == times.Length) return (i, i, 0f);
            return (i, i + 1, (time - times[i]) / (times[i + 1] - times[i]));
        }
    }
}
