using System.Net.Http;
using Autofac;
using Browser.Ng;
using Browser.Ng.Dialogs;
using Core.Http;
using ElleZo;
using ElleZo.Session;
using Telrania.Serialization;

namespace ZALVETIA.Common.BootstrapperModules
{
    /// <summary>
    /// The platform-independent ElleZo registrations: its settings, the dialog texts and the REST
    /// client over the platform's browser services and session storage, which a platform module
    /// registers on top.
    /// </summary>
    public abstract class ElleZoModuleBase : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ElleZoSettings>().As<IElleZoSettings>().SingleInstance();
            builder.RegisterInstance(new DialogMessages { RetryMessage = "Something went wrong. Please try again." });

            // Each session refresh gets a client over the program's message handler; RestElleZo
            // disposes it when the call ends.
            builder.Register(c =>
                {
                    var handlerFactory = c.Resolve<IHttpMessageHandlerFactory>();
                    return new RestElleZo(
                        c.Resolve<IBrowserPlatformServices>(),
                        c.Resolve<IElleZoSettings>(),
                        c.Resolve<DialogMessages>(),
                        c.Resolve<ISessionStorage<OneSession>>(),
                        () => new HttpClient(handlerFactory.Create()),
                        c.Resolve<IExternalBrowser>(),
                        c.Resolve<IDtoFormatter>());
                })
                .AsSelf()
                .SingleInstance();
            builder.Register<IElleZo>(c => c.Resolve<RestElleZo>());
        }
    }
}
