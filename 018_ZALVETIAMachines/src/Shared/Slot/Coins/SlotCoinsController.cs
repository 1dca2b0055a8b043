using Slots.Common;
using ZALVETIA.Machines.Shared.SlotGame.Balance;

namespace ZALVETIA.Machines.Shared.Slot.Coins
{
    /// <summary>The player's coins as a machine's own flow pays a win into them (Slot321's footer).</summary>
    public interface ISlotCoinsController
    {
        void UpdateBalance(long win);
    }

    /// <summary>
    /// The balance controller under the name Slot321's builder module registers: the win added to the session's coins.
    /// </summary>
    public class SlotCoinsController : SlotBalanceController, ISlotCoinsController
    {
        public SlotCoinsController(GameSession gameSession)
            : base(gameSession)
        {
        }
    }
}
