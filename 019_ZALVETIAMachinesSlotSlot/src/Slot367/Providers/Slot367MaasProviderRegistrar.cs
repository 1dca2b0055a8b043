/*
 * Registers five converters with the provider factory, and together they form two chains. The
 * start-game answer becomes the machine's start model, then the common start response, then the
 * engine's start response. The spin answer becomes the spin model, then the engine's spin
 * response. The constructor only stores the converters it receives, and registration hands each
 * one over keyed by its source and target types.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.StartGame;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Providers
{
    /// <summary>
    /// The machine's answers' converters (as 424's registrar): the start's answer to its model, to the common start and
    /// to the engine's; the spins' answer (spin, free spin and re-spin alike) to the spin model and to the engine's spin.
    /// </summary>
    public class Slot367MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot367StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot367StartGameResponseProvider _startGameResponseProvider;
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot367MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot367MaasSpinResponseProvider _spinResponseProvider;

        public Slot367MaasProviderRegistrar(
            Slot367StartGameRouteProvider startGameRouteProvider,
            Slot367StartGameResponseProvider startGameResponseProvider,
            StartGameResponseProvider regularStartGameProvider,
            Slot367MaasSpinRouteProvider spinRouteProvider,
            Slot367MaasSpinResponseProvider spinResponseProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
        }

        /// <summary>
        /// Each registration pairs a source type with a target type. A converter's target must be
        /// the next converter's source for the chain to link, so the model types are where the
        /// steps join.
        /// </summary>
        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot367MaasStartGameResponse, Slot367MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot367MaasStartGameModel, StartGameResponse>(_startGameResponseProvider);
            // The shared start-game converter takes the common start response made on the line
            // above and ends the start chain.
            providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);

            providerFactory.Register<Slot367MaasSpinResponse, Slot367MaasSpinModel>(_spinRouteProvider);
            // This machine's spin response provider fills the engine's SpinResponse from the
            // model. It sets free-spin begin flags and re-spin counters from the model's fields,
            // so the model must already be filled by the route provider.
            providerFactory.Register<Slot367MaasSpinModel, SpinResponse>(_spinResponseProvider);
        }
    }
}
