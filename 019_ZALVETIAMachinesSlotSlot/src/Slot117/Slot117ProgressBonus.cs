/*
 * Runs the progressive bonus as a minigame popup, shown through a popup controller built on the
 * same event aggregator. Run announces an open popup, builds and post-initializes the minigame
 * with the spin result and a win-popup callback, and awaits it. The callback builds the win popup
 * with the final numbers and shows it through the same controller without awaiting it. The bonus
 * result carries the minigame's progressive prize, or 0 when there is no minigame result.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.Scatter;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Events;
using Slots.Common.API.Model.Machine;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
  class Slot117ProgressBonus : SlotBonus
  {
    private const string MiniGamePopupPath = @"slot/popups/progressbar/multiplayer/scene.object";
    private readonly SlotPopupController _popupController;

    public Slot117ProgressBonus(Slots.Common.IEventAggregator eventAggregator) : base(eventAggregator)
    {
      _popupController = new SlotPopupController(eventAggregator);
    }

    private ScatterMinigamePopupV3 CreateScatterPopup(SpinResult spinResult)
    {
      var scatterPopup = UiControlFactory.CreateAndInitialize<Slot117MinigamePopup>(MiniGamePopupPath)
        .WithWinPopup(CreateWinPopup);
      // The requestor and spin result are passed in before the popup is shown, since the popup's
      // initial texts and click handling depend on them.
      scatterPopup.PostInitialize(MinigameRequestor, spinResult);
      return scatterPopup;
    }

    private void CreateWinPopup(double multiplier, double progressivePrize, double winAmount)
    {
      var popup = UiControlFactory.CreateAndInitialize<Slot117ProgressBonusWinPopup>().WithParams(multiplier, progressivePrize, winAmount); 
      _popupController.ShowAsyncV3(popup);
    }

    public override async Task<SlotBonusResult> Run(SpinResult spinResult)
    {
      // Not awaited, so building the minigame does not wait for the message to be handled.
      _eventAggregator.SendMessageAsync<SlotEvents.PopupIsOpened>();

      var scatterPopup = CreateScatterPopup(spinResult);

      await _popupController.ShowAsyncV3(scatterPopup);

      var result = new SlotBonusResult
      {
        ProgressivePrize = scatterPopup.MiniGameResult?.ProgressivePrize ?? 0
      };

      return result;
    }
  }
}
