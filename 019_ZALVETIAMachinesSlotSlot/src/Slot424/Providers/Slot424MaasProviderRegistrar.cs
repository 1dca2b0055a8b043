/*
 * Wires the Slot424 conversion providers into an IProviderFactory, each one registered under its
 * source and target types. The start game path runs in three registered steps: the server start
 * game DTO becomes a Slot424 model, the model becomes the common StartGameResponse, and that in
 * turn becomes the engine StartGameResponse. Spin, free spin and respin DTOs each convert into the
 * same Slot424MaasSpinModel, which has a single registration onward to the core SpinResponse.
 * Sticky icon DTOs reuse the Slot355 providers. Every instance arrives through the constructor,
 * and RegisterProviders only hands them to the factory.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame;
using Slots.Common.API.Model.Machine;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers
{
    public class Slot424MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot424StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot424StartGameResponseProvider _startGameResponseProvider;
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot424MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot424MaasSpinResponseProvider _spinResponseProvider;
        private readonly Slot424MaasFreeSpinRouteProvider _freeSpinRouteProvider;
        private readonly Slot424MaasReSpinRouteProvider _respinRouteProvider;
        private readonly Slot355NewStickyIconsProvider _stickyIconsProvider;
        private readonly Slot355PreviousStickyIconsProvider _previousStickyIconsProvider;

        /// <summary>
        /// The registrar creates no provider itself; it stores the given instances and keeps no
        /// other state.
        /// </summary>
        public Slot424MaasProviderRegistrar(
            Slot424StartGameRouteProvider startGameRouteProvider, 
            Slot424StartGameResponseProvider startGameResponseProvider, 
            StartGameResponseProvider regularStartGameProvider, 
            Slot424MaasSpinRouteProvider spinRouteProvider, 
            Slot424MaasSpinResponseProvider spinResponseProvider, 
            Slot424MaasFreeSpinRouteProvider freeSpinRouteProvider, 
            Slot424MaasReSpinRouteProvider respinRouteProvider, 
            Slot355NewStickyIconsProvider stickyIconsProvider, 
            Slot355PreviousStickyIconsProvider previousStickyIconsProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
            _freeSpinRouteProvider = freeSpinRouteProvider;
            _respinRouteProvider = respinRouteProvider;
            _stickyIconsProvider = stickyIconsProvider;
            _previousStickyIconsProvider = previousStickyIconsProvider;
        }

        /// <summary>
        /// The type arguments of each call name the conversion that provider performs, matching the
        /// input and output types of its IProvider declaration.
        /// </summary>
        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot424MaasStartGameResponse, Slot424MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot424MaasStartGameModel, StartGameResponse>(_startGameResponseProvider);
            // The last start game step uses a provider that is not specific to this slot and turns
            // the common response into the engine's response type.
            providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);

            providerFactory.Register<Slot424MaasSpinResponse, Slot424MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot424MaasSpinModel, Core.ReelNetAPI.SpinResponse>(_spinResponseProvider);

            // Free spin and respin results share the spin model, so they reach the client through
            // the same Slot424MaasSpinResponseProvider registered above.
            providerFactory.Register<Slot424MaasFreeSpinResponse, Slot424MaasSpinModel>(_freeSpinRouteProvider);
            providerFactory.Register<Slot424MaasReSpinResponse, Slot424MaasSpinModel>(_respinRouteProvider);

            // Both sticky icon registrations produce Slot355StickyIconsModel, one from new sticky
            // icons and one from replacements of earlier ones.
            providerFactory.Register<Slot355NewStickyIconsDto, Slot355StickyIconsModel>(_stickyIconsProvider);
            providerFactory.Register<Slot355ReplacementsDto, Slot355StickyIconsModel>(_previousStickyIconsProvider);
        }
    }
}
