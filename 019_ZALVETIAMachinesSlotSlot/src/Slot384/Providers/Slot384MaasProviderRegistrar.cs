/*
 * Tells the provider factory which converter turns each server answer into the next model, forming
 * two chains. The start answer becomes Slot384MaasStartGameModel, then the common
 * StartGameResponse, then the engine's StartGameResponse. The spin, free spin and mode-selection
 * answers become Slot384MaasSpinModel, then SpinResponse. The converters arrive by constructor
 * injection, and RegisterProviders only hands them to the factory.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot384.Model;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.FreeSpinsSelection;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot384.Providers.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using IProviderFactory = ReelsEngine.BaseGame.ReelNetAPI.IProviderFactory;
using StartGameResponse = Slots.Common.API.Model.Machine.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Providers
{
    /// <summary>
    /// Slot384's answers' converters (424's registrar's form): the start through its model to the common and the
    /// engine's start response; the spin, free spin and mode's choice to its spin model (the spin's and free spin's with
    /// their reels' heights), and that to the spin response.
    /// </summary>
    public class Slot384MaasProviderRegistrar : IProviderRegistrar
    {
        private readonly Slot384StartGameRouteProvider _startGameRouteProvider;
        private readonly Slot384StartGameResponseProvider _startGameResponseProvider;
        /// <summary>
        /// This is the common start converter, used for the last step from the common start
        /// response to the reel engine's.
        /// </summary>
        private readonly StartGameResponseProvider _regularStartGameProvider;
        private readonly Slot384MaasSpinRouteProvider _spinRouteProvider;
        private readonly Slot384MaasSpinResponseProvider _spinResponseProvider;
        private readonly Slot384MaasFreeSpinRouteProvider _freeSpinRouteProvider;
        private readonly Slot384FreeSpinsSelectionRouteProvider _selectionRouteProvider;

        public Slot384MaasProviderRegistrar(
            Slot384StartGameRouteProvider startGameRouteProvider,
            Slot384StartGameResponseProvider startGameResponseProvider,
            StartGameResponseProvider regularStartGameProvider,
            Slot384MaasSpinRouteProvider spinRouteProvider,
            Slot384MaasSpinResponseProvider spinResponseProvider,
            Slot384MaasFreeSpinRouteProvider freeSpinRouteProvider,
            Slot384FreeSpinsSelectionRouteProvider selectionRouteProvider)
        {
            _startGameRouteProvider = startGameRouteProvider;
            _startGameResponseProvider = startGameResponseProvider;
            _regularStartGameProvider = regularStartGameProvider;
            _spinRouteProvider = spinRouteProvider;
            _spinResponseProvider = spinResponseProvider;
            _freeSpinRouteProvider = freeSpinRouteProvider;
            _selectionRouteProvider = selectionRouteProvider;
        }

        /// <summary>
        /// Each Register pairs an input type with an output type, so one step's output type must
        /// match the next step's input. The three start links meet at Slot384MaasStartGameModel and
        /// at the common StartGameResponse.
        /// </summary>
        public void RegisterProviders(IProviderFactory providerFactory)
        {
            providerFactory.Register<Slot424MaasStartGameResponse, Slot384MaasStartGameModel>(_startGameRouteProvider);
            providerFactory.Register<Slot384MaasStartGameModel, StartGameResponse>(_startGameResponseProvider);
            providerFactory.Register<StartGameResponse, ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse>(_regularStartGameProvider);

            // The spin and free spin converters are wrapped, so after their own Map the model also
            // gets each reel's icon count from ViewReels. For example, view reels of 3, 5 and 4
            // icons give {0: 3, 1: 5, 2: 4}, and a null ViewReels gives an empty map.
            providerFactory.Register<Slot384MaasSpinResponse, Slot384MaasSpinModel>(new Slot384ReelHeightsRouteProvider<Slot384MaasSpinResponse>(_spinRouteProvider));
            // One spin-response converter serves all three spin-model sources, since each of them
            // ends in the same model type.
            providerFactory.Register<Slot384MaasSpinModel, SpinResponse>(_spinResponseProvider);
            providerFactory.Register<Slot384MaasFreeSpinResponse, Slot384MaasSpinModel>(new Slot384ReelHeightsRouteProvider<Slot384MaasFreeSpinResponse>(_freeSpinRouteProvider));
            // The mode-selection answer is not wrapped, so its model gets no icon counts from this
            // registrar.
            providerFactory.Register<Slot384MaasSelectFreeSpinModeResponse, Slot384MaasSpinModel>(_selectionRouteProvider);
        }
    }
}
