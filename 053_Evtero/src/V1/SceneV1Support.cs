/*
 * Registers version 1 scene support with a game. It adds the scene resource provider as a media
 * provider, adds four content readers to the default reader manager, and registers a factory for
 * "video2" scene objects.
 */
using Evtero.Media;
using Evtero.Resource.Scene.V1;
using Evtero.Content;
using Evtero.Content.V1;
using SceneResourceReader = Evtero.Content.V1.SceneResourceReader;
using Evtero.Graphics.Effects;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;

namespace Evtero.V1
{
	public static class SceneV1Support
	{
		public static void AddSupport(Game game)
		{
			game.MediaProviders.AddProvider(typeof(ISceneV1ResourceProvider),
				new SceneV1ResourceProvider());
            // The content readers go to the shared default manager; the overload below can target
            // any other manager.
            AddSupport(ContentTypeReaderManager.DefaultManager);
			// Scenes that name "video2" get a VideoSceneObject2 built from the two arguments
			// passed to the factory.
			SceneBuilder.RegisterSceneObjectFunction("video2", (g, cmng) => new VideoSceneObject2(g, cmng));
		}

		public static void AddSupport(ContentTypeReaderManager manager)
		{
			manager.AddReader(new SceneResourceReader());
			manager.AddReader(new AnimationReader());
			manager.AddReader(new EffectReader());
			manager.AddReader(new PexParticleReader());
		}
	}
}
