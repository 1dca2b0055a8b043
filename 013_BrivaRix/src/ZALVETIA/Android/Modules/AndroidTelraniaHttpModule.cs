/*
 * Registers the Android HTTP service builders for the shared Telrania HTTP module. There are two,
 * each a single instance: a default builder with the configured timeout and a "LongWaiting"
 * builder with double that timeout. Each builder takes its HttpClientHandler from the handler
 * factory. Each applies the proxy status current when it is created, and again every time the
 * proxy monitor reports a change.
 */
using System;
using System.Net.Http;
using Autofac;
using Telrania.Http;
using ZALVETIA.Common.BootstrapperModules;
using Core.Http;
using Core.Network;

namespace ZALVETIA.Android.Modules
{
    public class AndroidTelraniaHttpModule : TelraniaHttpModule
    {
        protected override void RegisterCommonHttpServiceBuilder(ContainerBuilder builder)
        {
            builder.Register(c =>
            {
                var timeout = c.Resolve<IClientHttpSettings>().CoreHttpSettings.HttpTimeout;
                return CreateBuilder(c, timeout);
            })
            .As<HttpServiceBuilder>()
            .SingleInstance();
        }

        protected override void RegisterLongWaitingHttpServiceBuilder(ContainerBuilder builder)
        {
            builder.Register(c =>
            {
                // Doubles the configured timeout, so 30 seconds becomes 60000 ms.
                var timeout = TimeSpan.FromMilliseconds(c.Resolve<IClientHttpSettings>().CoreHttpSettings.HttpTimeout.TotalMilliseconds * 2);
                return CreateBuilder(c, timeout);
            })
            .Named<HttpServiceBuilder>("LongWaiting")
            .SingleInstance();
        }

        private HttpServiceBuilder CreateBuilder(IComponentContext c, TimeSpan timeout)
        {
            var proxyMonitor = c.Resolve<IProxyStatusMonitor>();
            // The lambda calls the factory each time the builder needs a handler. The as-cast
            // gives null when the factory returns a handler that is not an HttpClientHandler.
            var builder = new NetHttpServiceBuilder(() => c.Resolve<IHttpMessageHandlerFactory>().Create() as HttpClientHandler)
                .Timeout(timeout);

            // The change handler is attached before the current status is applied, so no status
            // change goes unapplied.
            proxyMonitor.Changed += x => SetProxy(builder, x);
            SetProxy(builder, proxyMonitor.Status);

            return builder;
        }

        /// <summary>
        /// Only an enabled status changes the builder; a disabled status leaves it untouched.
        /// </summary>
        private void SetProxy(HttpServiceBuilder builder, ProxyStatus status)
        {
            if (status.IsEnabled)
            {
                builder.UseProxy(status.Host, status.Port);
            }
        }
    }
}
