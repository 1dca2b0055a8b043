/*
 * Reads an animation array from the content stream by handing the stream to the scene V1 resource
 * provider registered with the media providers.
 */
using Evtero.Media;
using Evtero.Resource.Scene.V1;

namespace Evtero.Content.V1
{
	public class AnimationReader : IContentTypeReader<Animation[]>
	{
		public object ReadObject(TypeReaderContext context, object instance)
		{
			return ReadType(context, instance);
		}

		public Animation[] ReadType(TypeReaderContext context, object instance)
		{
			var provider = context.Support.MediaProviders.GetProvider<ISceneV1ResourceProvider>();

			return provider.GetAnimationsResource(context.Stream);
		}
	}
}
