/*
 * Scene object whose particle layers come from a named EmotionParticle content asset: the name
 * arrives through the "ParticleName" property, and initialization loads that asset and builds
 * RootLayer from it before the base renderer object initializes.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Particles;
using Evtero.Particles.Emotion;

namespace Evtero.Scene.V2
{
    public class Particle2SceneObject : Particle2RendererSceneObject
    {
        public readonly IContentManager ContentManager;

        public string ParticlesName;

        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Adds this type's one entry and then chains to the base registration, so the single
        /// static map holds both levels' properties.
        /// </summary>
        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<Particle2SceneObject, string>("ParticleName", (o, v) => o.ParticlesName = v, o => o.ParticlesName);

            return Particle2RendererSceneObject.RegisterProperties(map);
        }

        public Particle2SceneObject(Game game, IContentManager manager) :
            base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            // With no name set, RootLayer is left as it was; the layers are assigned before
            // base.OnInitialize, so the base initialization sees them in place.
            if (!string.IsNullOrEmpty(ParticlesName))
            {
                var p = ContentManager.Load<EmotionParticle>(ParticlesName);
                RootLayer = ParticleLayerBuilder.BuildLayers(p, 1u);
            }

            base.OnInitialize();
        }
    }
}
