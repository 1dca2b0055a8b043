/*
 * Registers the slot 369 MAAS API, service and response converter as externally owned, so the
 * container never disposes them. It also registers one route configuration and one writable
 * response provider each for the start-game and spin models.
 */
using Autofac;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Request.Configuration;
using ZALVETIA.Machines.Shared.Maas.Model;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Service;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Configurations;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using ZALVETIA.Machines.Slot.Slot.Slot369.Services;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Modules
{
	public class Slot369MaasModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<Slot369MaasApi>()
				.As<ISlot369MaasApi>()
				.ExternallyOwned();

			builder.RegisterType<Slot369Service>()
				.As<ISlot369Service>()
				.ExternallyOwned();

			builder.RegisterType<PierreMaasResponseConverter>()
				.As<IPierreMaasResponseConverter>()
				.ExternallyOwned();

			builder.RegisterType<Slot369MaasRequestConfiguration>()
				.As<IMaasRequestRouteConfiguration>()
				.SingleInstance();

			// A single shared instance stands behind all three services. Whatever is written
			// through the writable interface is what both start-game readers and
			// ICommunalJackpotBonusProvider consumers then see.
			builder.RegisterType<WritableResponseProvider<Slot369MaasStartGameModel>>()
				.As<IResponseProvider<Slot369MaasStartGameModel>>()
				.As<IResponseProvider<ICommunalJackpotBonusProvider>>()
				.As<IWritableResponseProvider<Slot369MaasStartGameModel>>()
				.SingleInstance();

			builder.RegisterType<WritableResponseProvider<Slot369MaasSpinModel>>()
				.As<IResponseProvider<Slot369MaasSpinModel>>()
				.As<IWritableResponseProvider<Slot369MaasSpinModel>>()
				.SingleInstance();
		}
	}
}
