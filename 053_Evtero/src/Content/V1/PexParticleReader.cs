/*
 * Content reader that builds a ParticleResource by parsing the context stream with
 * PexParticleProvider; the untyped ReadObject forwards to ReadType, and the instance argument is
 * ignored.
 */
using Evtero.Resource.Scene.V1;

namespace Evtero.Content.V1
{
	public class PexParticleReader : IContentTypeReader<ParticleResource>
	{
        public object ReadObject(TypeReaderContext context, object instance)
        {
            return ReadType(context, instance);
        }

        public ParticleResource ReadType(TypeReaderContext context, object instance)
        {
            var provider = new PexParticleProvider(context.Stream);
            return provider.GetParticleResource();
        }
    }
}
