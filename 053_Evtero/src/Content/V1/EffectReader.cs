/*
 * Loads an effect description through the scene V1 resource provider, then builds the runtime
 * Effect with the game's effect factory.
 */
using Evtero.Graphics.Effects;
using Evtero.Media;
using Evtero.Resource.Scene.V2;
using Evtero.Scene.Builders.V2;

namespace Evtero.Content.V1
{
	public class EffectReader : IContentTypeReader<Effect>
	{
		public object ReadObject(TypeReaderContext context, object instance)
		{
			return ReadType(context, instance);
		}

		public Effect ReadType(TypeReaderContext context, object instance)
		{
			var provider = context.Support.MediaProviders.GetProvider<ISceneV1ResourceProvider>();
            var resource = provider.GetEffectResource(context.Stream);

			EffectBuilder builder = new EffectBuilder(context.Support.Game.RenderSupport.EffectFactory);

			return builder.BuildEffect(resource);
		}
	}
}
