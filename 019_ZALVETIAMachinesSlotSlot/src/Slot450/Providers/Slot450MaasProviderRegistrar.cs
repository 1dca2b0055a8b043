/*
 * Registers the Slot450 conversion providers with a provider factory, each keyed by its source and
 * target types. The registrations form chains. The MAAS start-game response becomes a Slot450
 * start-game model, then the common StartGameResponse, then the reels engine's StartGameResponse.
 * Spin, free-spin and wheel responses all convert into the one Slot450MaasSpinModel, and only that
 * model maps on to a SpinResponse, so every kind of round shares the same later step. The
 * constructor only stores the providers, and RegisterProviders hands them to the factory.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Wheel;
using Slots.Common.API.Model.Machine;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers
{
    public class Slot450MaasProviderRegistrar: IProviderRegistrar
    {
        private readonly Slot450StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot450StartGameResponseProvider _startGameResponseProvider;
        /// <summary>
        /// A general start-game provider, not a Slot450 type, that performs the last step of the
        /// start-game chain into the reels engine type.
        /// </summary>
        private readonly StartGameResponseProvider _regularStartGameProvider;

        private readonly Slot450MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot450MaasSpinResponseProvider _spinResponseProvider;

        private readonly Slot450MaasFreeSpinRouteProvider _freeSpinRouteProvider;

        private readonly Slot450MaasWheelSpinRouteProvider _wheelSpinRouteProvider;

        public Slot450MaasProviderRegistrar(Slot450StartGameRouteProvider startGameRouteProvider,
            Slot450StartGameResponseProvider startGameResponseProvider,
            StartGameResponseProvider regularStartGameProvider,
            Slot450MaasSpinRouteProvider spinRouteProvider,
            Slot450MaasSpinResponseProvider spinResponseProvider,
            Slot450MaasFreeSpinRouteProvider freeSpinRouteProvider,
            Slot450MaasWheelSpinRouteProvider wheelSpinRouteProvider)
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
            // Each Register call pairs an input type with an output type, and the output of one
            // step is the input of the next, so the type arguments of these three calls must line
            // up.
            providerFactory.Register<Slot450MaasStartGameResponse, Slot450MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot450MaasStartGameModel, StartGameResponse>(_startGameResponseProvider);
            providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);
            
            // A normal spin response is first turned into the shared spin model, which is then
            // mapped to a SpinResponse.
            providerFactory.Register<Slot450MaasSpinResponse, Slot450MaasSpinModel>(_spinRouteProvider);
            providerFactory.Register<Slot450MaasSpinModel, SpinResponse>(_spinResponseProvider);
            
            // Free-spin and wheel results have no SpinResponse step of their own; because they
            // produce the same model, they reuse the spin mapping registered above.
            providerFactory.Register<Slot450MaasFreeSpinResponse, Slot450MaasSpinModel>(_freeSpinRouteProvider);
            
            providerFactory.Register<Slot450WheelResponse, Slot450MaasSpinModel>(_wheelSpinRouteProvider);
        }
    }
}
