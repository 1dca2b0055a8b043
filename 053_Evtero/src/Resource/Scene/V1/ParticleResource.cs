/*
 * Holds every setting of one particle emitter as plain settable properties, with no behavior of
 * its own. Most values come as a base value paired with a Variance partner. ParticleSceneObject
 * loads this through the content manager and hands it to the particle builder. It also reads
 * Texture and the two blend factors itself.
 */
namespace Evtero.Resource.Scene.V1
{
	public class ParticleResource
	{
		public string Texture { get; set; }
		public Vector2D SourcePosition { get; set; }
		public Vector2D SourcePositionVariance { get; set; }
		public float Speed { get; set; }
		public float SpeedVariance { get; set; }
		public float LifeSpan { get; set; }
		public float LifeSpanVariance { get; set; }
		public float Angle { get; set; }
		public float AngleVariance { get; set; }
		public Vector2D Gravity { get; set; }
		public float RadialAcceleration { get; set; }
		public float TangentialAcceleration { get; set; }
		public float RadialAccelVariance { get; set; }
		public float TangentialAccelVariance { get; set; }
		public ColorF StartColor { get; set; }
		public ColorF StartColorVariance { get; set; }
		public ColorF FinishColor { get; set; }
		public ColorF FinishColorVariance { get; set; }
		public int MaxParticles { get; set; }
		public float StartParticleSize { get; set; }
		public float StartParticleSizeVariance { get; set; }
		public float FinishParticleSize { get; set; }
		public float FinishParticleSizeVariance { get; set; }
		public float Duration { get; set; }
		/// <summary>
		/// These two factors replace the source and destination factors of an alpha-blend
		/// description, which the scene object then turns into a blend state.
		/// </summary>
		public Evtero.Graphics.States.BlendFactor BlendFuncSource { get; set; }
		public Evtero.Graphics.States.BlendFactor BlendFuncDestination { get; set; }
		public float RotationStart { get; set; }
		public float RotationStartVariance { get; set; }
		public float RotationEnd { get; set; }
		public float RotationEndVariance { get; set; }
	}
}
