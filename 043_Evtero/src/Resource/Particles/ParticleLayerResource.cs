/*
 * Holds one particle layer's settings in readonly fields, which the constructor assigns once from
 * its arguments without any validation.
 */
using Evtero.Particles.Emotion;

namespace Evtero.Resource.Particles;

public class ParticleLayerResource
{
	public readonly EmitterResource EmitterResource;

	/// <summary>
	/// May be null; the array reference is stored as passed, so any later change to its elements is
	/// visible here.
	/// </summary>
	public readonly KeyFrame2[]? KeyFrames;

	public readonly uint Capacity;

	public readonly ParticlesFlags ParticlesFlags;

	public readonly int BirthIndex;

	public readonly int DeathIndex;

	public ParticleLayerResource(EmitterResource emRes, KeyFrame2[]? keyFrames, uint capacity, ParticlesFlags flags, int birthIndex, int deathIndex)
	{
		EmitterResource = emRes;
		KeyFrames = keyFrames;
		Capacity = capacity;
		ParticlesFlags = flags;
		BirthIndex = birthIndex;
		DeathIndex = deathIndex;
	}
}
