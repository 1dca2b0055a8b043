/*
 * Registers the WebSocket client components with Autofac and sends the library's log output to
 * XLog. The settings, proxy provider, traits, random source and security settings are each shared
 * as a single instance. Hashing, socket factories, HTTP clients, sockets and message clients get a
 * new instance for each dependency.
 */
using Autofac;
using ZALVETIA.Common.Bootstrapper;
using WebSockets;
using WebSockets.Sockets;
using LogManager = WebSockets.LogManager;

namespace BrivaRix.Common.BootstrapperModules
{
    public class WebSocketsModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Points the WebSockets logger factory at WebSocketXLogTarget, so each tag gets a
            // logger backed by XLog. This is a global side effect that happens when the module
            // loads.
            LogManager.LoggerFactoryFunc = tag => new WebSocketXLogTarget(tag);

            builder
                .RegisterType<LantavexWebSocketMessageClientSettings>()
                .As<IWebSocketMessageClientSettings>()
                .SingleInstance();

            builder
                .RegisterType<HttpProxyProvider>()
                .As<IHttpProxyProvider>()
                .SingleInstance();

            builder
                .RegisterType<SHA1>()
                .As<ISHA1Hash>()
                .InstancePerDependency();

            builder
                .RegisterType<SocketFactory>()
                .As<ISocketFactory>()
                .InstancePerDependency();

            // ExternallyOwned means Autofac does not dispose these instances, so whoever resolves
            // them is responsible for disposing them.
            builder
                .RegisterType<CustomHttpClient>()
                .As<ICustomHttpClient>()
                .InstancePerDependency()
                .ExternallyOwned();

            // ExternallyOwned and NotUniquePerMoment are applied together only to these socket and
            // message client registrations.
            builder
                .RegisterType<ClientWebSocket>()
                .As<IClientWebSocket>()
                .InstancePerDependency()
                .ExternallyOwned()
                .NotUniquePerMoment();

            builder
                .RegisterType<WebSocketMessageClient>()
                .As<IWebSocketMessageClient>()
                .InstancePerDependency()
                .ExternallyOwned()
                .NotUniquePerMoment();

            builder
                .RegisterType<WebSocketTraits>()
                .As<IWebSocketTraits>()
                .SingleInstance();

            builder
                .RegisterType<SimpleWebSocketRandom>()
                .As<IWebSocketRandom>()
                .SingleInstance();

            builder
                .RegisterType<WebSocketSecuritySettings>()
                .As<IWebSocketSecuritySettings>()
                .SingleInstance();
        }
    }
}
