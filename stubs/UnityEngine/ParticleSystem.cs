// Stand-in for the Unity engine: ParticleSystem, state only. main is a struct view that writes
// through to its system, as in Unity.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private MinMaxCurve startLifetime = 5f;
        private MinMaxCurve startSize = 1f;
        private MinMaxGradient startColor = Color.white;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public MinMaxCurve startLifetime { get => system.startLifetime; set => system.startLifetime = value; }
            public MinMaxCurve startSize { get => system.startSize; set => system.startSize = value; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
        }

        /// <summary>
        /// Holds only a constant, unlike Unity's MinMaxCurve, which also has a mode, curves and
        /// two-constant ranges.
        /// </summary>
        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float value) => new MinMaxCurve { constant = value };
        }

        public struct MinMaxGradient
        {
            public Color color;

            public static implicit operator MinMaxGradient(Color value) => new MinMaxGradient { color = value };
        }
    }
}
