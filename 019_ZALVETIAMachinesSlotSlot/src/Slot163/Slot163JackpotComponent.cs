/*
 * Makes jackpot values follow the server-reported average bet rather than the current bet. Each
 * parsed spin response stores a positive average and keeps the previous one. UpdateJackpots
 * compares the two to decide whether to add an extra non-spin update. Bet changes, free-spin
 * buttons and the jackpot panel click are ignored.
 */
using System;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using Evtero;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.ShiftedCounter;
using ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot163
{
    internal class Slot163JackpotComponent : Slot125JackpotComponent
    {
        private double _oldAverageBet;
        private double _averageBet = 1.0;

        public Slot163JackpotComponent(int jackpotsCount, IJackpotConfig slotConfig) : base(jackpotsCount, slotConfig)
        {
        }

        public Slot163JackpotComponent(int[] jackpotProgressiveIds, IJackpotConfig slotConfig) : base(
            jackpotProgressiveIds, slotConfig)
        {
        }

        /// <summary>
        /// Jackpot values are computed from the average bet times the line count, e.g. an average
        /// of 0.5 on 20 lines gives 10.
        /// </summary>
        protected override double GetBet() => _averageBet * MachineEnvironment.BetManager.LinesCount;

        protected override void ParseProgressiveStates(SpinResponse spinResult, bool onStart = false)
        {
            base.ParseProgressiveStates(spinResult, onStart);
            var serverAverageBet = spinResult.AverageBet;

            // A zero or negative average is ignored, so the last stored value, initially 1.0,
            // stays in use and _oldAverageBet is left alone.
            if (serverAverageBet > 0)
            {
                _oldAverageBet = _averageBet;
                _averageBet = serverAverageBet;
            }
        }

        protected override void UpdateJackpots(bool onSpin)
        {
            // An average that moved by more than 0.1 during a spin, e.g. 1.0 to 2.0, first gets an
            // update with onSpin false and then the regular spin update.
            var isSpinConnectJackpotUpdate = Math.Abs(_oldAverageBet - _averageBet) > 0.1f & onSpin;

            if (isSpinConnectJackpotUpdate)
                base.UpdateJackpots(false);

            base.UpdateJackpots(onSpin);
        }

        protected override void InitializeFreeSpinsButtons()
        {
        }

        public override void Handle(BetChanged message)
        {
        }

        protected override void OnJackpotPanelButtonClicked()
        {
        }

        protected override CellPropsProvider GetCellPropsProvider() => base.GetCellPropsProvider()
            .WithCellShift('1', 0.15f);
    }
}
