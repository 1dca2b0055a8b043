/*
 * Contract that creates message handlers, switches handler type by name, reports proxy support,
 * and raises HandlerTypeChanged.
 */
using System;
using System.Net.Http;

namespace Core.Http
{
    public interface IHttpMessageHandlerFactory
    {
        event Action<string> HandlerTypeChanged;

        HttpMessageHandler Create();
        void SetHandlerType(string handlerType);
        bool IsProxySupported { get; }
    }
}
