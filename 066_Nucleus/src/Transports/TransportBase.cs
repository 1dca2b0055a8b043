/*
 * Abstract base for transports: Start records the request and hands off to the subclass's
 * InternalStart, after which subclasses can look up their own settings entry by name and raise
 * Stopped, Receiving and Sending through the protected Invoke helpers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nucleus.Channels;
using Nucleus.Dto;

namespace Nucleus.Transports
{
    public abstract class TransportBase : ITransport
    {
        private TransportRequest _request;

        public abstract TransportType TransportType { get; }
        public abstract TransferMode Mode { get; protected set; }

        public async Task Start(TransportRequest request,
            Channel<byte[], Job<byte[]>> channel,
            TransferMode requestedTransferMode,
            string connectionId,
            CancellationToken cancellationToken)
        {
            // Stored before InternalStart runs, so GetTransportSettings already sees the request
            // during startup.
            _request = request;
            await InternalStart(request, channel, requestedTransferMode, connectionId, cancellationToken).ConfigureAwait(false);
        }

        protected abstract Task InternalStart(TransportRequest request,
            Channel<byte[], Job<byte[]>> channel,
            TransferMode requestedTransferMode,
            string connectionId,
            CancellationToken cancellationToken);

        public abstract Task Stop(bool graceful);

        protected TransportSettings GetTransportSettings()
        {
            var transportTypeName = GetName();
            // Returns null when there is no request, no settings array or no entry whose type
            // equals GetName(); if several entries match, the first one wins.
            return _request?.TransportsSettings?.FirstOrDefault(transportSettings => transportSettings.type == transportTypeName);
        }

        protected abstract string GetName();

        /// <summary>
        /// Each event starts with an empty handler, so the Invoke helpers can call it without a
        /// null check even before anyone subscribes.
        /// </summary>
        public event Action<TransportException> Stopped = exception => { };
        public event Action Receiving = () => { };
        public event Action Sending = () => { };

        protected void InvokeStopped(TransportException exception = null)
        {
            Stopped(exception);
        }

        protected void InvokeReceiving()
        {
            Receiving();
        }

        protected void InvokeSending()
        {
            Sending();
        }
    }
}
