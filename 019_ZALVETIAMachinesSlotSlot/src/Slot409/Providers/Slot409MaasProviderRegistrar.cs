/*
 * Wires the Slot409 MaaS response and model providers into a provider factory, each registration
 * keyed by a pair of types. The start-game registrations chain through shared types: the common
 * StartGameResponse appears in the first two pairs and Slot409MaasStartGameModel in the second and
 * third, linking the engine StartGameResponse to Slot409MaasStartGameResponse. The spin, free-spin
 * and re-spin response types are all paired with Slot409MaasSpinModel, so all three feed one spin
 * model, and that model is in turn paired with SpinResponse. The registrar holds only the injected
 * providers and keeps no other state.
 */
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Core.ReelNetAPI;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Providers.StartGame;
using Slots.Common.API.Model.Machine;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers
{
	public class Slot409MaasProviderRegistrar : IProviderRegistrar
	{
		/// <summary>
		/// Not a Slot409 type; it is registered for the pair made of the common and the engine
		/// StartGameResponse types.
		/// </summary>
		private readonly StartGameResponseProvider _regularStartGameProvider;
		private readonly Slot409StartGameRouteProvider _startGameRouteProvider;
		private readonly Slot409StartGameResponseProvider _startGameResponseProvider;
		private readonly Slot409MaasSpinRouteProvider _spinRouteProvider;
		private readonly Slot409MaasSpinResponseProvider _spinResponseProvider;
		private readonly Slot409MaasReSpinRouteProvider _maasReSpinRouteProvider;
		private readonly Slot409MaasFreeSpinRouteProvider _freeSpinRouteProvider;

		public Slot409MaasProviderRegistrar(
			StartGameResponseProvider regularStartGameProvider,
			Slot409StartGameRouteProvider startGameRouteProvider,
			Slot409StartGameResponseProvider startGameResponseProvider,
			Slot409MaasSpinRouteProvider spinRouteProvider,
			Slot409MaasSpinResponseProvider spinResponseProvider,
			Slot409MaasReSpinRouteProvider maasReSpinRouteProvider,
			Slot409MaasFreeSpinRouteProvider freeSpinRouteProvider
		)
		{
			_regularStartGameProvider = regularStartGameProvider;
			_startGameRouteProvider = startGameRouteProvider;
			_startGameResponseProvider = startGameResponseProvider;
			_spinRouteProvider = spinRouteProvider;
			_spinResponseProvider = spinResponseProvider;
			_maasReSpinRouteProvider = maasReSpinRouteProvider;
			_freeSpinRouteProvider = freeSpinRouteProvider;
		}
		
		/// <summary>
		/// Registers each of the seven injected providers exactly once, each under its own type
		/// pair.
		/// </summary>
		public void RegisterProviders(IProviderFactory providerFactory)
		{
			providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);
			providerFactory.Register<Slot409MaasStartGameModel, StartGameResponse>(_startGameResponseProvider);
			providerFactory.Register<Slot409MaasStartGameResponse, Slot409MaasStartGameModel>(_startGameRouteProvider);
			providerFactory.Register<Slot409MaasSpinResponse, Slot409MaasSpinModel>(_spinRouteProvider);
			providerFactory.Register<Slot409MaasSpinModel, SpinResponse>(_spinResponseProvider);
			// Free-spin and re-spin responses reuse Slot409MaasSpinModel rather than having a
			// model of their own.
			providerFactory.Register<Slot409MaasFreeSpinResponse, Slot409MaasSpinModel>(_freeSpinRouteProvider);
			providerFactory.Register<Slot409MaasReSpinResponse, Slot409MaasSpinModel>(_maasReSpinRouteProvider);
		}
	}
}
