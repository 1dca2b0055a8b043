/*
 * Builds a protocol on top of a byte-array channel connection for a given request.
 */
using Nucleus.Channels;

namespace Nucleus.Protocols
{
    public interface IProtocolFactory<TMessage, in TRequest>
    {
        IProtocol<TMessage> Create(ChannelConnection<byte[], Job<byte[]>> channel, TRequest request);
    }
}
