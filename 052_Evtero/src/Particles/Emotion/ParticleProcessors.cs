/*
 * Pairs a layer updater with a layer renderer as one value.
 */
using System.Runtime.CompilerServices;
using Evtero.Graphics;

namespace Evtero.Particles.Emotion;

public struct ParticleProcessors
{
    public LayerUpdater Updater;
    public LayerRenderer Renderer;
}
