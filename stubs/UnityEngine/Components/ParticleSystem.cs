// Stand-in for UnityEngine.ParticleSystem, its modules and ParticleSystemShapeType /
// ParticleSystemMeshShapeType: state only, no particles are made or drawn. The module structs
// read and write the settings kept on their system, as Unity's do. Play and Stop set the playing
// state of the system and, as in Unity, of the systems below it; a system plays from the start,
// as with Unity's default "play on awake". Gradients are handed out and taken in as copies.
using System;

namespace UnityEngine
{
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

    public enum ParticleSystemMeshShapeType { Vertex = 0, Edge = 1, Triangle = 2 }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        class Settings
        {
            public MinMaxCurve startLifetime = 5f;
            public int maxParticles = 1000;
            public float startRotation;
            public bool shapeEnabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public ParticleSystemMeshShapeType meshShapeType;
            public MeshRenderer meshRenderer;
            public SkinnedMeshRenderer skinnedMeshRenderer;
            public bool emissionEnabled = true;
            public MinMaxCurve rateOverTime = 10f;
            public Gradient colorOverLifetime = new Gradient();
        }

        [SerializeField] Settings m_Settings = new Settings();
        bool playing = true;

        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }
        public ColorOverLifetimeModule colorOverLifetime { get { return new ColorOverLifetimeModule(this); } }

        public float startRotation { get { return m_Settings.startRotation; } set { m_Settings.startRotation = value; } }

        public bool isPlaying { get { return playing; } }
        public bool isStopped { get { return !playing; } }

        public void Play() { foreach (var system in GetComponentsInChildren<ParticleSystem>()) system.playing = true; }
        public void Stop() { foreach (var system in GetComponentsInChildren<ParticleSystem>()) system.playing = false; }

        static Gradient Copy(Gradient gradient)
        {
            if (gradient == null) return null;
            var copy = new Gradient();
            copy.SetKeys(gradient.colorKeys, gradient.alphaKeys);
            return copy;
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Gradient gradient) { this.gradient = gradient; }

            public Gradient gradient { get; set; }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxCurve startLifetime { get { return system.m_Settings.startLifetime; } set { system.m_Settings.startLifetime = value; } }
            public int maxParticles { get { return system.m_Settings.maxParticles; } set { system.m_Settings.maxParticles = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem system;
            internal ShapeModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get { return system.m_Settings.shapeEnabled; } set { system.m_Settings.shapeEnabled = value; } }
            public ParticleSystemShapeType shapeType { get { return system.m_Settings.shapeType; } set { system.m_Settings.shapeType = value; } }
            public ParticleSystemMeshShapeType meshShapeType { get { return system.m_Settings.meshShapeType; } set { system.m_Settings.meshShapeType = value; } }
            public MeshRenderer meshRenderer { get { return system.m_Settings.meshRenderer; } set { system.m_Settings.meshRenderer = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return system.m_Settings.skinnedMeshRenderer; } set { system.m_Settings.skinnedMeshRenderer = value; } }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }

            public bool enabled { get { return system.m_Settings.emissionEnabled; } set { system.m_Settings.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return system.m_Settings.rateOverTime; } set { system.m_Settings.rateOverTime = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient color
            {
                get { return new MinMaxGradient(Copy(system.m_Settings.colorOverLifetime)); }
                set { system.m_Settings.colorOverLifetime = Copy(value.gradient); }
            }
        }
    }
}
