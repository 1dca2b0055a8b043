/*
 * Jackpot tooltip bound to the "tooltip_btn" button that appears on start only under extra
 * conditions.
 */
using ZALVETIA.Machines.Slot.BoardGame;
using ZALVETIA.Machines.Slot.Slot.Slot163;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    internal class Slot200InfoPopupComponent : Slot163JackpotTooltipComponent
    {
        private readonly IBoardGameCollectStatusProvider _collectStatusProvider;

        public Slot200InfoPopupComponent(IBoardGameCollectStatusProvider collectStatusProvider)
        {
            _collectStatusProvider = collectStatusProvider;
        }

        protected override string ButtonId => "tooltip_btn";

        /// <summary>
        /// Shows only if the base condition holds, the current stop response has no respins left
        /// and the board game status reports collected. CurrentResponse must be non-null here.
        /// </summary>
        protected override bool ShowOnStartCondition => base.ShowOnStartCondition && GameStateMachine.Stop.CurrentResponse.ReSpinCount == 0 && _collectStatusProvider.IsCollected;
    }
}
