/*
 * Filters win messages for this slot. The base win message is sent only outside free spins, and
 * only when the spin is not a winning surprise of type 6 with a positive random-event multiplier.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {
    public class Slot111SlotGame<T> : GraphicsSlotGame<T> where T : BaseReelsGame {

        public Slot111SlotGame(GraphicsSlotGameParams slotGameParams) : base(slotGameParams) {
        }

        protected override void SendWinMessage(long count, double freeSpinsAmount) {

            var spinResult = ResponseWrapper.SpinResult;
            // All three conditions must hold to block the message; for example, type 6 with a zero
            // multiplier or a zero win still sends it.
            bool isWinMush = spinResult.surpriseType == 6 && spinResult.randomEventMultiplier > 0 && spinResult.winAmount > 0;

            if (!SlotStateListener.IsFreeSpins && !isWinMush) {
                base.SendWinMessage(count, freeSpinsAmount);
            }
        }

    }

}
