/*
 * Reports sizeof(Particle13877320), the size of each raw particle record this updater reads and
 * writes.
 */
using System.Numerics;
using System.Runtime.CompilerServices;

using Evtero.Particles;

namespace Evtero.Particles.Emotion
{
    public partial class LayerUpdater2144585196 : LayerUpdater
    {
        public override unsafe int ParticleSize => sizeof(Particle13877320);
    }
}
