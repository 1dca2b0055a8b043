/*
 * Wires the Slot417 converters into a provider factory so that server DTOs become game models and
 * then the responses the reel engine uses. The constructor only stores the seven injected
 * providers, and RegisterProviders registers each one under a source and target type pair. Start
 * game goes through three steps: the server start-game response to Slot417MaasStartGameModel, that
 * model to the shared StartGameResponse, and that response to the reel-engine StartGameResponse.
 * Spin, free-spin and re-spin responses each map to Slot417MaasSpinModel, and one provider is
 * registered from that model to SpinResponse.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot417.Providers
{
    using ZALVETIA.Machines.Core.ReelNetAPI;
    using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
    using ZALVETIA.Machines.Slot.ReelNetAPI;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Model;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.FreeSpins;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.ReSpins;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.Spin;
    using ZALVETIA.Machines.Slot.Slot.Slot417.Providers.StartGame;
    using global::Slots.Common.API.Model.Machine;
    using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
    using StartGameResponse = global::Slots.Common.API.Model.Machine.StartGameResponse;

    public class Slot417MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot417StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot417StartGameResponseProvider _startGameResponseProvider;
        /// <summary>
        /// This is the generic provider, not a Slot417 one, and it is used only for the last
        /// start-game step, from the shared response type to the reel-engine type.
        /// </summary>
        private readonly StartGameResponseProvider _regularStartGameProvider;
        
        private readonly Slot417MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot417MaasSpinResponseProvider _spinResponseProvider;
        
        private readonly Slot417MaasFreeSpinRouteProvider _freeSpinRouteProvider;
        
        private readonly Slot417MaasReSpinRouteProvider _respinRouteProvider;

        public Slot417MaasProviderRegistrar(
            Slot417StartGameRouteProvider startGameRouteProvider,
            Slot417StartGameResponseProvider startGameResponseProvider,
            StartGameResponseProvider regularStartGameProvider,
            Slot417MaasSpinRouteProvider spinRouteProvider,
            Slot417MaasSpinResponseProvider spinResponseProvider,
            Slot417MaasFreeSpinRouteProvider freeSpinRouteProvider,
            Slot417MaasReSpinRouteProvider respinRouteProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
            _freeSpinRouteProvider = freeSpinRouteProvider;
            _respinRouteProvider = respinRouteProvider;
        }

        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot417MaasStartGameResponse, Slot417MaasStartGameModel>(_startGameRouteProvider);
            // The pair matches this provider's declared IProvider<Slot417MaasStartGameModel,
            // StartGameResponse>. The StartGameResponse alias here is the Slots.Common type, so
            // the next line spells out the reel-engine type of the same name in full.
            providerFactory.Register<Slot417MaasStartGameModel, StartGameResponse>(_startGameResponseProvider);
            providerFactory.Register<StartGameResponse, global::ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);

            providerFactory.Register<Slot417MaasSpinResponse, Slot417MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot417MaasSpinModel, SpinResponse>(_spinResponseProvider);
            
            // Free-spin and re-spin responses target the same Slot417MaasSpinModel as regular
            // spins, so no separate model-to-SpinResponse registration is made for them.
            providerFactory.Register<Slot417MaasFreeSpinResponse, Slot417MaasSpinModel>(_freeSpinRouteProvider);
            
            providerFactory.Register<Slot417MaasReSpinResponse, Slot417MaasSpinModel>(_respinRouteProvider);
        }
    }
}
