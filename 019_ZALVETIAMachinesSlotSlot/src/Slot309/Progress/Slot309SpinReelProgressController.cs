using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.ReelEngineTools;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot309.Progress
{
    /// <summary>
    /// A bet's progress on the reels: each cell it has marked shows its mark over the reels (`progress_cell_N`, N the
    /// cell's index; `static` after a bet's change, `show` as a spin marks it, `full` once the progress is completed;
    /// invented ids and states), kept as the reels' overlapping icons; none while disabled.
    /// </summary>
    public class Slot309SpinReelProgressController
    {
        private const string CellId = "progress_cell_{0}";

        private readonly ISlotSceneProvider _sceneProvider;
        private readonly ReelEngineOverlappingIconsController _overlappingIconsController;
        private bool _isEnabled = true;

        public Slot309SpinReelProgressController(ISlotSceneProvider sceneProvider, ReelEngineOverlappingIconsController overlappingIconsController)
        {
            _sceneProvider = sceneProvider;
            _overlappingIconsController = overlappingIconsController;
        }

        public void SetEnabled(bool isEnabled) => _isEnabled = isEnabled;

        public Task SetReelsByBetProgressAsync(IEnumerable<int> indexes, long bet, bool isBetChanged, bool isCompleted, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            if (isBetChanged)
            {
                ResetByBetProgress();
            }

            if (!_isEnabled)
            {
                return Task.CompletedTask;
            }

            foreach (var index in indexes)
            {
                if (_sceneProvider.SlotScene?.FindById<ControlNode>(string.Format(CellId, index)) is { } cell)
                {
                    cell.PostStateMachineEvent(isCompleted ? "full" : isBetChanged ? "static" : "show");
                    _overlappingIconsController.Add(cell);
                }
            }

            return Task.CompletedTask;
        }

        public void ResetByBetProgress() => _overlappingIconsController.Clear();
    }
}
