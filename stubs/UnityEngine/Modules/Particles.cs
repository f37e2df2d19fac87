// Stand-in for UnityEngine's particle system: the modules are views that write through to the system's plain settings.
namespace UnityEngine
{
    public enum ParticleSystemShapeType { Sphere = 0, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
    public enum ParticleSystemRenderSpace { View, World, Local, Facing, Velocity }

    /// <summary>
    /// Only the shape, main and emission settings are stored here, and no particles are ever
    /// emitted or simulated. Unity's particle system also plays, simulates and renders them.
    /// </summary>
    public class ParticleSystem : Component
    {
        Vector3 shapeScale = Vector3.one, shapePosition;
        ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        float startLifetime = 5f, startSizeX = 1f, startSizeY = 1f, rateOverTime = 10f;

        public ShapeModule shape => new ShapeModule(this);
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
            public Vector3 position { get => ps.shapePosition; set => ps.shapePosition = value; }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
            public float startSizeX { get => ps.startSizeX; set => ps.startSizeX = value; }
            public float startSizeY { get => ps.startSizeY; set => ps.startSizeY = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public float rateOverTime { get => ps.rateOverTime; set => ps.rateOverTime = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public float minParticleSize { get; set; }
        public ParticleSystemRenderSpace alignment { get; set; }
    }
}
