/*
 * Wires the game's response converters into a provider factory, each registered under the source
 * and target types it converts between. Start-game data passes through three links in a row: the
 * game's start-game response becomes its start-game model, that model becomes the common
 * start-game response, and that becomes the reel engine's start-game response. Spin, free-spin,
 * respin and mini-game responses each convert into the same spin model, and only that model has a
 * converter on to the engine's spin response. The wheel's jackpot item list converts separately
 * into a wheel jackpot model. RegisterProviders reads the fields the constructor stores.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Wheel;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers
{
    public class Slot451MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot451StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot451StartGameResponseProvider _startGameResponseProvider;
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot451MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot451MaasSpinResponseProvider _spinResponseProvider;
        private readonly Slot451MaasFreeSpinRouteProvider _freeSpinRouteProvider;
        private readonly Slot451MiniGameRouteProvider _miniGameRouteProvider;
        private readonly Slot451MaasReSpinRouteProvider _respinRouteProvider;
        private readonly Slot451WheelConfigurationProvider _wheelConfigurationProvider;

        /// <summary>
        /// Arguments are stored without checks, so a null argument is only handed on when
        /// RegisterProviders runs.
        /// </summary>
        public Slot451MaasProviderRegistrar(
            Slot451StartGameRouteProvider startGameRouteProvider,
            Slot451StartGameResponseProvider startGameResponseProvider,
            StartGameResponseProvider regularStartGameProvider,
            Slot451MaasSpinRouteProvider spinRouteProvider,
            Slot451MaasSpinResponseProvider spinResponseProvider,
            Slot451MaasFreeSpinRouteProvider freeSpinRouteProvider, 
            Slot451MiniGameRouteProvider miniGameRouteProvider,
            Slot451MaasReSpinRouteProvider respinRouteProvider,
            Slot451WheelConfigurationProvider wheelConfigurationProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
            _freeSpinRouteProvider = freeSpinRouteProvider;
            _miniGameRouteProvider = miniGameRouteProvider;
            _respinRouteProvider = respinRouteProvider;
            _wheelConfigurationProvider = wheelConfigurationProvider;
        }

        /// <summary>
        /// Registers one converter per type pair, nine in all; the generic arguments decide under
        /// which source and target types each converter is registered.
        /// </summary>
        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot451MaasStartGameResponse, Slot451MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot451MaasStartGameModel, Slots.Common.API.Model.Machine.StartGameResponse>(_startGameResponseProvider);
            // This link needs fully qualified type names because both the common model namespace
            // and the reel engine namespace define a StartGameResponse.
            providerFactory.Register<Slots.Common.API.Model.Machine.StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);
            providerFactory.Register<Slot451MaasSpinResponse, Slot451MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot451MaasSpinModel, SpinResponse>(_spinResponseProvider);
            // Free-spin, respin and mini-game responses are mapped into the spin model rather than
            // into engine responses of their own, so the spin model converter above ends all four
            // chains.
            providerFactory.Register<Slot451MaasFreeSpinResponse, Slot451MaasSpinModel>(_freeSpinRouteProvider);
            providerFactory.Register<Slot451MaasReSpinResponse, Slot451MaasSpinModel>(_respinRouteProvider);
            providerFactory.Register<Slot451MiniGameResponse, Slot451MaasSpinModel>(_miniGameRouteProvider);
            providerFactory.Register<IList<Slot451WheelJackpotItemDto>, Slot451WheelJackpotModel>(_wheelConfigurationProvider);
        }
    }
}
