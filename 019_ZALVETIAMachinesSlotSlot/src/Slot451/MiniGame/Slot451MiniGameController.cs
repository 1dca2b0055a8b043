/*
 * Opens the mini-game selection popup through the machine popup manager and passes it the current
 * free spins mode id as the popup's input. The id is taken from the latest spin response when one
 * is current, and otherwise from the start-game response. This lets the popup reflect a mode
 * reached during play or one restored when the game is loaded.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Evtero;
using Slots.Common.BlockingAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.MiniGame
{
    public class Slot451MiniGameController
    {
        private readonly IMachineOpenPopupManager _machineOpenPopupManager;
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        private readonly IResponseProvider<Slot451MaasStartGameModel> _startModel;

        /// <summary>
        /// Current?.FreeSpinsModeId is an int? that is null only when no spin response exists, so a
        /// spin response carrying 0 still wins over the start-game value; the start-game response
        /// must be present before any spin arrives.
        /// </summary>
        public int FreeSpinsModeId => _spinModel.Current?.FreeSpinsModeId ?? _startModel.Current.FreeSpinsModeId;

        public Slot451MiniGameController(IMachineOpenPopupManager machineOpenPopupManager, IResponseProvider<Slot451MaasSpinModel> spinModel, IResponseProvider<Slot451MaasStartGameModel> startModel)
        {
            _machineOpenPopupManager = machineOpenPopupManager;
            _spinModel = spinModel;
            _startModel = startModel;
        }

        public Task ShowPopupAsync(CancellationToken token)
        {
#pragma warning disable CS0618 // Type or member is obsolete
            // The type arguments name the popup controller, its int input and its Unit result; the
            // returned task comes straight from the popup manager.
            return _machineOpenPopupManager.OpenPopupAsync<Slot451MiniGameSelectionPopupController<Slot451MiniGamePopup>, int, Unit>(FreeSpinsModeId, token, BlockingActionCommandType.Chilli_minigame, true, BlockingActionSource.GameEngine);
#pragma warning restore CS0618 // Type or member is obsolete
        }
    }
}
