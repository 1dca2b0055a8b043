/*
 * Autofac module that adds Android registrations on top of the base module. It registers the
 * browser platform service, the external browser and a single session storage instance named
 * "ElleZoSessions". It also registers an IElleZo that wraps the REST implementation in a decorator
 * bound to the supplied task scheduler.
 */
using System.Threading.Tasks;
using Autofac;
using Browser.Ng;
using Browser.Ng.Android;
using Browser.Ng.Dialogs;
using ZALVETIA.Common.BootstrapperModules;
using ElleZo;
using ElleZo.Session;
using Telrania.Serialization;

namespace Slots.Android.Common
{
	public class AndroidElleZoModule : ElleZoModuleBase
	{
		private readonly TaskScheduler _taskScheduler;

		public AndroidElleZoModule(TaskScheduler taskScheduler)
		{
			_taskScheduler = taskScheduler;
		}

		protected override void Load(ContainerBuilder builder)
		{
			base.Load(builder);

			builder.RegisterType<AndroidBrowserPlatformService>().As<IBrowserPlatformServices>();
			builder.Register<ISessionStorage<OneSession>>(c => new SessionStorage<OneSession>("ElleZoSessions", c.Resolve<IDtoFormatter>())).SingleInstance();
			
			builder.Register<IElleZo>(c => new ElleZoActiveObjectDecorator(c.Resolve<RestElleZo>(), _taskScheduler));
			builder.RegisterType<AndroidExternalBrowser>().As<IExternalBrowser>();
		}
	}
}
