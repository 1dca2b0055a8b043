/*
 * Writes one payload, waiting for room and retrying whenever TryWrite fails. If the wait returns
 * false, the payload is not written, and cancelling the token ends the wait with a cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Channels;
using Nucleus.Logging;

namespace Nucleus.Extensions
{
  public static class ChannelWriterExtensions
  {
    public static async Task WritePayloadAsync<T>(this ChannelWriter<T> writer, T payload, LogContext logContext, CancellationToken cancellationToken)
    {
      while (await writer.WaitToWriteAsync().WithCancellation(logContext, cancellationToken).ConfigureAwait(false))
      {
        // Fast loop to write the messages
        if (writer.TryWrite(payload))
        {
          break;
        }
      }
    }
  }
}
