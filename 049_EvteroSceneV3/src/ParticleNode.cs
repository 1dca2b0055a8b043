/*
 * Renders a particle effect loaded by name. When ParticlesName is set, either initialization path
 * loads an EmotionParticle through the content manager and builds RootLayer from it before the
 * base initialization runs.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Particles.Emotion;

using System.Threading.Tasks;

namespace Evtero.Scene.V3
{
    public class ParticleNode : ParticleRendererNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Exposed under the key ParticleName while writing the ParticlesName field, with null
            // as the default.
            map.Register<ParticleNode, string>("ParticleName",
                (o, v) => o.ParticlesName = v,
                o => o.ParticlesName, null);
            return ParticleRendererNode.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public readonly IContentManager ContentManager;

        public string ParticlesName;

        public ParticleNode(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            // A null or empty name skips loading and leaves RootLayer unchanged.
            if (! string.IsNullOrEmpty(ParticlesName))
            {
                EmotionParticle particle = ContentManager.Load<EmotionParticle>(ParticlesName);
                RootLayer = ParticleLayerBuilder.BuildLayers(particle, 1);
            }
            // Runs after RootLayer is assigned, so base initialization sees the built layers.
            base.OnInitialize();
        }

        protected override async Task OnInitializeAsync()
        {
            if (! string.IsNullOrEmpty(ParticlesName))
            {
                // Same steps as OnInitialize, but the load is awaited, so RootLayer is assigned
                // only after the content arrives.
                EmotionParticle particle = await ContentManager.LoadAsync<EmotionParticle>(ParticlesName);
                RootLayer = ParticleLayerBuilder.BuildLayers(particle, 1);
            }
            await base.OnInitializeAsync();
        }
    }
}
