/*
 * Registers the Slot442 conversion providers with a provider factory, so that raw server responses
 * for start game, spin, free spin and respin are turned into client response types. Each
 * registration pairs a source type with a target type. The output type of one registration is the
 * input type of another, so start game data passes through three conversions and spin-like data
 * through two. The constructor only stores the injected providers, and RegisterProviders hands
 * each of them to the factory. The class keeps no state beyond those seven references.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Providers.StartGame;
using Slots.Common.API.Model.Machine;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Providers
{
    public class Slot442MaasProviderRegistrar : IProviderRegistrar
    {
        #region Private Fields

        private readonly Slot442StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot442StartGameResponseProvider _startGameResponseProvider;
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot442MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot442MaasSpinResponseProvider _spinResponseProvider;
        private readonly Slot442MaasFreeSpinRouteProvider _freeSpinRouteProvider;
        private readonly Slot442MaasReSpinRouteProvider _respinRouteProvider;

        #endregion Private Fields

        #region Public Constructors

        public Slot442MaasProviderRegistrar(Slot442StartGameRouteProvider startGameRouteProvider,
            Slot442StartGameResponseProvider startGameResponseProvider, StartGameResponseProvider regularStartGameProvider,
            Slot442MaasSpinRouteProvider spinRouteProvider, Slot442MaasSpinResponseProvider spinResponseProvider,
            Slot442MaasFreeSpinRouteProvider freeSpinRouteProvider, Slot442MaasReSpinRouteProvider respinRouteProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
            _freeSpinRouteProvider = freeSpinRouteProvider;
            _respinRouteProvider = respinRouteProvider;
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Performs seven registrations. Start game runs from Slot442MaasStartGameResponse to
        /// Slot442MaasStartGameModel, then to the Slots.Common StartGameResponse, and then to the
        /// ReelsEngine StartGameResponse. Spin runs from Slot442MaasSpinResponse to
        /// Slot442MaasSpinModel, and then to the Core SpinResponse.
        /// </summary>
        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot442MaasStartGameResponse, Slot442MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot442MaasStartGameModel, StartGameResponse>(_startGameResponseProvider);
            // The last start game step uses the general StartGameResponseProvider rather than a
            // Slot442 one, because by this point the data already has the shared Slots.Common
            // shape.
            providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);
            providerFactory.Register<Slot442MaasSpinResponse, Slot442MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot442MaasSpinModel, Core.ReelNetAPI.SpinResponse>(_spinResponseProvider);
            // Free spin and respin responses each get their own route provider, but both produce
            // Slot442MaasSpinModel. That lets all three spin kinds share the single
            // model-to-SpinResponse registration above.
            providerFactory.Register<Slot442MaasFreeSpinResponse, Slot442MaasSpinModel>(_freeSpinRouteProvider);
            providerFactory.Register<Slot442MaasReSpinResponse, Slot442MaasSpinModel>(_respinRouteProvider);
        }

        #endregion Public Methods
    }
}
