using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Shared.Slot.Components.ProgressPanel.Popup.Win.V2;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot112.ProgressPanel
{
    /// <summary>
    /// Machine 112's progress bonus: the scatter mini game that a spin's result names (its mini game id) ends with its
    /// win popup, or its jackpot popup once its jackpot was won, showing the result's win; a result naming none of its
    /// mini games plays nothing (the win is the spin's, paid with it: the bonus brings no prize of its own). Once the machine
    /// unloads the bonus is cancelled, and no silent respin is asked for it.
    /// </summary>
    internal class Slot112ProgressBonus : SlotBonus
    {
        private readonly IReadOnlyList<Slot112MiniGameParameters> _miniGames;
        private readonly SlotPopupController _popupController;

        public Slot112ProgressBonus(IEventAggregator eventAggregator, params Slot112MiniGameParameters[] miniGames)
            : base(eventAggregator)
        {
            _miniGames = miniGames;
            _popupController = new SlotPopupController(eventAggregator);
        }

        public bool IsCancelled { get; private set; }

        public override async Task<SlotBonusResult> Run(SpinResult spinResult)
        {
            var miniGame = _miniGames.FirstOrDefault(game => game.ScatterMiniGameType == (Slot112ScatterMiniGameType)spinResult.minigameId);
            if (miniGame == null || IsCancelled)
                return new SlotBonusResult();

            var result = new SlotBonusResult { IsJackpotWon = miniGame.JackotWon };
            var popupPath = miniGame.JackotWon ? miniGame.JackpotPopupPath : miniGame.WinPopupPath;
            miniGame.JackotWon = false;
            using (var popup = new ProgressBonusWinPopup(_game, ResourceFactory, SceneVersion, popupPath))
            {
                popup.WithParams(1, spinResult.winAmount, spinResult.winAmount);
                await _popupController.ShowAsync(popup);
            }

            return result;
        }

        public override void Unload()
        {
            IsCancelled = true;
            base.Unload();
        }
    }
}
