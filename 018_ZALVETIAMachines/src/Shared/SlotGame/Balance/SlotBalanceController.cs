using Slots.Common;

namespace ZALVETIA.Machines.Shared.SlotGame.Balance
{
    /// <summary>
    /// The player's balance as a machine's own flow pays a win into it (the re-spins' end, once their win is shown): the
    /// win is added to the session's coins, as the slot game does on a spin's win.
    /// </summary>
    public class SlotBalanceController
    {
        private readonly GameSession _gameSession;

        public SlotBalanceController(GameSession gameSession)
        {
            _gameSession = gameSession;
        }

        public void UpdateBalance(long win)
        {
            _gameSession.AddToCoinsFromSlot(win);
        }
    }
}
