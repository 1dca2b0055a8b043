/*
 * Runs the progress-bar bonus as two popups shown one after the other. The first is a books
 * minigame built from the spin result. The second is a win popup showing the multiplier,
 * progressive prize and win amount that the minigame produced. Each popup is shown through a
 * ShowNormalEvent and awaited on its completion source, then disposed when its using block ends.
 * Only the progressive prize reaches the caller.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.Components.ProgressPanel.Popup.Win.V2;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Events;
using ContentSystem.Scenes;
using Evtero;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using SpinResult = Slots.Common.API.Model.Machine.SpinResult;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenProgressBonus : SlotBonus
    {
        private readonly SceneVersion _version;

        public HalloweenProgressBonus(IEventAggregator eventAggregator, SceneVersion version)
            : base(eventAggregator)
        {
            _version = version;
        }

        /// <summary>
        /// Builds the popup with the base SceneVersion, while the win popup uses the version passed
        /// to this class's constructor.
        /// </summary>
        protected HalloweenBooksMinigamePopup CreateScatterPopup(SpinResult spinResult)
        {
            var popup = new HalloweenBooksMinigamePopup(ResourceFactory, MinigameRequestor, SceneVersion);
            popup.ConfigurePopupComponents(spinResult);
            return popup;
        }
        
        private BaseSlotPopup CreateWinPopup(double multiplier, double progressivePrize, double winAmount)
        {
            return new ProgressBonusWinPopup(_game, ResourceFactory, _version, "slot/popups/progressbar/win/scene.object")
                .WithParams(multiplier, progressivePrize, winAmount);
        }
        
        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            // The returned task is not awaited, so popup creation goes ahead without waiting for
            // this message.
            _eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();
            double multiplier;
            double progressivePrize;
            double winAmount;
            using (var scatterPopup = CreateScatterPopup(spinResult))
            {
                if (scatterPopup == null)
                {
                    throw new System.OperationCanceledException();
                }

                scatterPopup.RootSceneObject.CenterSceneFullPosition();
                _eventAggregator.SendMessage(new SlotEvents.ShowNormalEvent(scatterPopup.RootSceneObject, scatterPopup.TaskCompletionSource, true));
                // The results are copied into locals after the minigame completes, because the
                // popup is disposed when this block ends.
                await scatterPopup.TaskCompletionSource.Task;
                multiplier = scatterPopup.ProgressiveMultiplier;
                progressivePrize = scatterPopup.ProgressivePrize;
                winAmount = scatterPopup.WinAmount;
            }

            using (var winPopup = CreateWinPopup(multiplier, progressivePrize, winAmount))
            {
                winPopup.SceneObject.CenterSceneFullPosition();
                // The win popup opens only after the minigame popup has been disposed.
                _eventAggregator.SendMessage(new SlotEvents.ShowNormalEvent(winPopup.SceneObject, winPopup.ShowCompletionSource, true));
                await winPopup.ShowCompletionSource.Task;
            }

            // The multiplier and win amount are only displayed; the result carries the progressive
            // prize alone.
            return new SlotBonusResult{ ProgressivePrize = progressivePrize };
        }
    }
}
