using Autofac;
using Core.Http;
using Telrania.Http;
using Telrania.Serialization;
using Telrania.Serialization.NewtonsoftJson;
using IHttpService = Telrania.Http.IHttpService;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The HTTP service the program's API clients talk through, its long-waiting twin under the
    /// name "LongWaiting", and the JSON formatter of their bodies. A platform module supplies the
    /// builders; by default they are .NET's, with the common timeout.
    /// </summary>
    public class TelraniaHttpModule : Module
    {
        public const string LongWaiting = "LongWaiting";

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ClientHttpSettings>().As<IClientHttpSettings>().SingleInstance();
            builder.RegisterType<JsonDtoFormatter>().As<IDtoFormatter>().SingleInstance();

            RegisterCommonHttpServiceBuilder(builder);
            RegisterLongWaitingHttpServiceBuilder(builder);

            builder.Register(c => c.Resolve<HttpServiceBuilder>().Build())
                .As<IHttpService>()
                .SingleInstance();
            builder.Register(c => c.ResolveNamed<HttpServiceBuilder>(LongWaiting).Build())
                .Named<IHttpService>(LongWaiting)
                .SingleInstance();
        }

        protected virtual void RegisterCommonHttpServiceBuilder(ContainerBuilder builder)
        {
            builder.Register(c => new NetHttpServiceBuilder().Timeout(c.Resolve<IClientHttpSettings>().CoreHttpSettings.HttpTimeout))
                .As<HttpServiceBuilder>()
                .SingleInstance();
        }

        protected virtual void RegisterLongWaitingHttpServiceBuilder(ContainerBuilder builder)
        {
            builder.Register(c => new NetHttpServiceBuilder().Timeout(c.Resolve<IClientHttpSettings>().CoreHttpSettings.HttpTimeout + c.Resolve<IClientHttpSettings>().CoreHttpSettings.HttpTimeout))
                .Named<HttpServiceBuilder>(LongWaiting)
                .SingleInstance();
        }
    }
}
