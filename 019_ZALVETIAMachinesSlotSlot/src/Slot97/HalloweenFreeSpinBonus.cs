/*
 * Runs the scatter bonus for this machine. It announces that a popup is opening, builds the
 * pumpkin minigame popup from the spin result, centres it and asks for it to be shown. It then
 * waits until the popup completes its task source and returns the scatter entry that was picked.
 * The popup exists only for the duration of Run.
 */
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinBonus : SlotBonus
    {
        private const string SCENE_PATH = "slot/popups/scatter/scene.object";
        public HalloweenFreeSpinBonus(IEventAggregator eventAggregator)
            : base(eventAggregator)
        {
        }

        protected ScatterMinigamePopup CreateScatterPopup(SpinResult spinResult)
        {
            var result = new HalloweenPumpkinsMinigamePopup(ResourceFactory, SCENE_PATH, MinigameRequestor, SceneVersion);
            result.ConfigurePopupComponents(spinResult);
            return result;
        }

        public async override Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            // Neither message sent here is awaited, so the popup is built while listeners handle
            // them.
            _eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
            using (var scatterPopup = CreateScatterPopup(spinResult))
            {
                Utils.CenterSceneFullPosition(scatterPopup.RootSceneObject, null);

                _eventAggregator.SendMessageAsync(new SlotEvents.ShowNormalEvent(scatterPopup.RootSceneObject, scatterPopup.TaskCompletionSource, true));

                // Run resumes only once the popup completes this source, which the show request
                // also carries.
                await scatterPopup.TaskCompletionSource.Task;
                scatterPopup.Dispose();

                // The result holds the entry of ScatterInfos at SelectedButtonIndex, e.g. index 2
                // picks the third entry; with no minigame result it holds null.
                return new SlotBonusResult()
                {
                    ScatterInfo = scatterPopup.MiniGameResult != null ? scatterPopup.MiniGameResult.ScatterInfos[scatterPopup.SelectedButtonIndex] : null
                };
            }
        }
    }
}
