/*
 * Registers with the provider factory the conversions that carry server responses through Slot421
 * models into engine responses. Each Register call pairs a source type and a target type with the
 * provider instance that performs that step. Start-game data passes through three hops: Slot421
 * response, Slot421 model, common StartGameResponse, ReelsEngine StartGameResponse. Spin,
 * free-spin and wheel-spin responses each have their own route provider, but all three produce
 * Slot421MaasSpinModel, which a single response provider turns into SpinResponse.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers.Wheel;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Providers
{
    public class Slot421MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot421StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot421StartGameResponseProvider _startGameResponseProvider;
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot421MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot421MaasSpinResponseProvider _spinResponseProvider;
        private readonly Slot421MaasFreeSpinRouteProvider _freeSpinRouteProvider;
        private readonly Slot421MaasWheelSpinRouteProvider _wheelSpinRouteProvider;

        public Slot421MaasProviderRegistrar(
            Slot421StartGameRouteProvider startGameRouteProvider,
            Slot421StartGameResponseProvider startGameResponseProvider,
            StartGameResponseProvider regularStartGameProvider,
            Slot421MaasSpinRouteProvider spinRouteProvider,
            Slot421MaasSpinResponseProvider spinResponseProvider,
            Slot421MaasFreeSpinRouteProvider freeSpinRouteProvider,
            Slot421MaasWheelSpinRouteProvider wheelSpinRouteProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
            _freeSpinRouteProvider = freeSpinRouteProvider;
            _wheelSpinRouteProvider = wheelSpinRouteProvider;
        }

        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot421MaasStartGameResponse, Slot421MaasStartGameModel>(_startGameRouteProvider);
            // Full names are needed here because two different StartGameResponse types are in
            // scope, one from Slots.Common and one from ReelsEngine.
            providerFactory.Register<Slot421MaasStartGameModel, Slots.Common.API.Model.Machine.StartGameResponse>(_startGameResponseProvider);
            providerFactory.Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);
            providerFactory.Register<Slot421MaasSpinResponse, Slot421MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot421MaasSpinModel, SpinResponse>(_spinResponseProvider);
            // Free-spin and wheel-spin responses share the spin model, so they go through the same
            // spin response provider registered above.
            providerFactory.Register<Slot421MaasFreeSpinResponse, Slot421MaasSpinModel>(_freeSpinRouteProvider);
            providerFactory.Register<Slot421MaasWheelSpinResponse, Slot421MaasSpinModel>(_wheelSpinRouteProvider);
        }
    }
}
