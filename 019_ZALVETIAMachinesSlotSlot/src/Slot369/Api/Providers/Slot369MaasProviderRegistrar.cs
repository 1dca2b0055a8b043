/*
 * Registers the machine's converters so each answer is converted in stages. The start answer
 * becomes the start model, then the common start response, then the engine's own start response.
 * Every spin answer becomes the spin model and then the spin response. The start and spin route
 * providers each serve two stages, so each instance is registered twice under different type
 * pairs.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Providers
{
    /// <summary>The machine's converters: the start's answer to its model to the common start to the engine's; every spin's answer to the spin model to the spin response.</summary>
    public class Slot369MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot369StartGameRouteProvider _startGameRouteProvider;
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot369SpinRouteProvider _spinRouteProvider;

        public Slot369MaasProviderRegistrar(Slot369StartGameRouteProvider startGameRouteProvider, StartGameResponseProvider regularStartGameProvider,
            Slot369SpinRouteProvider spinRouteProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
        }

        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot369MaasStartGameResponse, Slot369MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot369MaasStartGameModel, StartGameResponse>(_startGameRouteProvider);
            // The last start stage uses the shared StartGameResponseProvider, so this machine adds
            // no start conversion of its own past the common response.
            providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);
            providerFactory.Register<Slot369MaasSpinResponse, Slot369MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot369MaasSpinModel, SpinResponse>(_spinRouteProvider);
        }
    }
}
