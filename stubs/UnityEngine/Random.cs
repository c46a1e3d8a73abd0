// Stand-in for the Unity engine: Random, the engine's shared random number generator.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        public static void InitState(int seed) => rng = new System.Random(seed);

        // Upper bound excluded; an empty range gives min.
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;

        // Upper bound included.
        public static float Range(float min, float max) => min + (max - min) * (rng.Next(0x1000001) / (float)0x1000000);

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var p = new Vector3(Next(), Next(), Next());
                    if (p.x * p.x + p.y * p.y + p.z * p.z <= 1f)
                    {
                        return p;
                    }
                }
            }
        }

        private static float Next() => Range(-1f, 1f);
    }
}
