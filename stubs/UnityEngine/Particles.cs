// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer: the settings are kept as plain
// data and Play/Stop keep the play state; no particles are simulated or drawn.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear }

    public enum ParticleSystemSimulationSpace { World }

    public enum ParticleSystemShapeType { Box }

    public enum ParticleSystemRenderMode { Billboard }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
    }

    public class ParticleSystem : Component
    {
        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;
            public float curveMultiplier;
            public AnimationCurve curve;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
                curveMultiplier = 0f;
                curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                constantMin = 0f;
                constantMax = 0f;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient
        {
            public Color colorMin;
            public Color colorMax;
            public Gradient gradient;

            public MinMaxGradient(Color min, Color max)
            {
                colorMin = min;
                colorMax = max;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                colorMin = Color.white;
                colorMax = Color.white;
                this.gradient = gradient;
            }
        }

        public class MainModule
        {
            public bool playOnAwake = true;
            public bool loop = true;
            public float duration = 5f;
            public MinMaxCurve startSpeed;
            public MinMaxCurve startSize;
            public MinMaxCurve startLifetime;
            public MinMaxGradient startColor;
            public int maxParticles = 1000;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        public class EmissionModule
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime;
        }

        public class ShapeModule
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType;
            public Vector3 scale = Vector3.one;
        }

        public class VelocityOverLifetimeModule
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve x;
            public MinMaxCurve y;
            public MinMaxCurve z;
        }

        public class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color;
        }

        public class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();

        /// <summary>
        /// isPlaying starts false and only Play sets it, so main.playOnAwake has no effect here,
        /// unlike Unity, where a system with playOnAwake set starts playing on its own when
        /// enabled.
        /// </summary>
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Play here changes only this system's flag, unlike Unity's Play(), which by default also
        /// plays child particle systems.
        /// </summary>
        public void Play() => isPlaying = true;

        /// <summary>
        /// Both arguments are ignored: children are not stopped even when withChildren is true, and
        /// since nothing is simulated there are no particles to clear.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) => isPlaying = false;
    }
}
