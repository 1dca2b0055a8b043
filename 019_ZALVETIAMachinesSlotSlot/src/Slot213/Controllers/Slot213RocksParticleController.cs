using System.Collections.Generic;
using System.Threading;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using Evtero;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Controllers
{
    /// <summary>
    /// Makes the particles of the removed rocks: one particle scene (loaded from the particles' path) on each rock's
    /// position, moved down by the config's correction of where a rock appears; it keeps them until they are deleted.
    /// </summary>
    internal class Slot213RocksParticleController
    {
        private readonly IParticleBuilder _particleBuilder;
        private readonly int _correctStartRockPosition;

        public Slot213RocksParticleController(IParticleBuilder particleBuilder, int correctStartRockPosition)
        {
            _particleBuilder = particleBuilder;
            _correctStartRockPosition = correctStartRockPosition;
        }

        public IList<ParticleViewModel> ParticlesModels { get; } = new List<ParticleViewModel>();

        /// <summary>A particle for each position, until the token is cancelled; the particles made now.</summary>
        public IList<ParticleViewModel> CreateParticleViewModels(IList<Vector2D> positions, CancellationToken token, string path)
        {
            var models = new List<ParticleViewModel>();
            foreach (var position in positions)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }
                var particle = (AbstractNode)_particleBuilder.Build(path);
                particle.TransformModel.Position = new Vector2D(position.X, position.Y + _correctStartRockPosition);
                models.Add(new ParticleViewModel(particle));
            }
            foreach (var model in models)
            {
                ParticlesModels.Add(model);
            }
            return models;
        }

        /// <summary>The particles made so far are disposed.</summary>
        public void DeleteAll()
        {
            foreach (var model in ParticlesModels)
            {
                model.Particle.Dispose();
            }
            ParticlesModels.Clear();
        }
    }
}
