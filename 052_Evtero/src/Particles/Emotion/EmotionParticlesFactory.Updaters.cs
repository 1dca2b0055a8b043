using System;
using System.Collections.Generic;

namespace Evtero.Particles.Emotion
{
    public static partial class EmotionParticlesFactory
    {
        private const string UpdaterPrefix = "LayerUpdater";

        /// <summary>
        /// Registers the generated updaters. Each is named after the particle flags it was generated
        /// for (LayerUpdater + the flag value masked with SystemAffectFlagsMask) and keyed by them; a
        /// name that is no such value, or a class without a parameterless constructor, is skipped.
        /// </summary>
        private static Dictionary<ParticlesFlags, LayerUpdater> Init()
        {
            var updaters = new Dictionary<ParticlesFlags, LayerUpdater>();
            foreach (Type type in typeof(LayerUpdater).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(LayerUpdater).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }
                if (!type.Name.StartsWith(UpdaterPrefix, StringComparison.Ordinal)
                    || !ulong.TryParse(type.Name.Substring(UpdaterPrefix.Length), out ulong value))
                {
                    continue;
                }
                var flags = (ParticlesFlags)value;
                if ((flags & ParticlesFlags.SystemAffectFlagsMask) != flags)
                {
                    continue;
                }
                updaters[flags] = (LayerUpdater)Activator.CreateInstance(type);
            }
            return updaters;
        }
    }
}
