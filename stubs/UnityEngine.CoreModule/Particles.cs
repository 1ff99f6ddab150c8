// Stand-in for Unity's particle system, colliders and world-space canvas pieces, plain: a particle system
// counts what it emits and keeps its settings; nothing is simulated or drawn.
namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public ShapeModule shape { get; } = new ShapeModule();

        public MainModule main { get; } = new MainModule();

        public int particleCount { get; private set; }

        public void Emit(int count) => particleCount += count;

        public class ShapeModule
        {
            public Vector3 rotation { get; set; }
            public Vector3 scale { get; set; } = Vector3.one;
        }

        public class MainModule
        {
            public bool startSize3D { get; set; }
            public MinMaxCurve startSize { get; set; }
            public MinMaxCurve startSpeed { get; set; }
            public MinMaxCurve startLifetime { get; set; }
        }

        public struct MinMaxCurve
        {
            public float constant;

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve { constant = constant };
        }
    }

    public sealed class ParticleSystemRenderer : Component
    {
        public Material material { get; set; }
    }

    public class Collider : Component
    {
    }
}
