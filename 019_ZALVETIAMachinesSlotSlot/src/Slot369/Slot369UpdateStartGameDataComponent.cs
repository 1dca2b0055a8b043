/*
 * Hooks into the game state machine's MakeRequest state. On each entry it copies the latest spin
 * model's balance, bet and free-spin counts into the stored start-game model, so later reads of
 * the start data match the session. The subscription is added in Initialize and removed in
 * Unsubscribe.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Model;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot369
{
    /// <summary>
    /// Keeps the start's data the machine holds up to date with each spin's answer: the player's balance, the last bet and
    /// the free spins running.
    /// </summary>
    public class Slot369UpdateStartGameDataComponent : SlotComponent
    {
        private readonly IResponseProvider<Slot369MaasStartGameModel> _startGame;
        private readonly IResponseProvider<Slot369MaasSpinModel> _spin;

        public Slot369UpdateStartGameDataComponent(IResponseProvider<Slot369MaasStartGameModel> startGame, IResponseProvider<Slot369MaasSpinModel> spin)
        {
            _startGame = startGame;
            _spin = spin;
        }

        public override void Initialize()
        {
            base.Initialize();
            GameStateMachine.MakeRequest.ParamedEntered += OnResponse;
        }

        public override void Unsubscribe()
        {
            // GameStateMachine may be null here, so the handler is only detached when it exists.
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= OnResponse;
            }

            base.Unsubscribe();
        }

        /// <summary>
        /// The state's SpinResponse arguments are ignored; both models come from the response
        /// providers.
        /// </summary>
        private void OnResponse(SpinResponse current, SpinResponse previous)
        {
            var start = _startGame.Current;
            var spin = _spin.Current;
            // If either model is not yet held, for example before the start has answered, nothing
            // is changed.
            if (start == null || spin == null)
            {
                return;
            }

            start.BalanceInCoins = spin.BalanceInCoins;
            start.LastBet = spin.Bet;
            // A new DTO replaces the old one each time. A spin reporting 3 current and 10 total
            // free spins stores exactly those two values.
            start.FreeSpins = new FreeSpinsDto { CurrentFreeSpinAmount = spin.CurrentFreeSpinCount, TotalFreeSpinAmount = spin.TotalFreeSpinCount };
        }
    }
}
