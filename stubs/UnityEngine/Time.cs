// Stand-in for the Unity engine: Time, advanced by a fixed step each frame.
namespace UnityEngine
{
    public static class Time
    {
        internal const float Step = 1f / 60f;

        public static float time { get; private set; }
        public static float deltaTime => Step;
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            time = frameCount * Step;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
        }
    }
}
