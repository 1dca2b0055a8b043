using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot111 {
    public class Slot111SlotGame<T> : GraphicsSlotGame<T> where T : BaseReelsGame {

        public Slot111SlotGame(GraphicsSlotGameParams slotGameParams) : base(slotGameParams) {
        }

        /// <summary>
        /// The win message is sent only outside free spins (a win of surprise type 6 that its multiplier
        /// multiplies too: no other part tells it).
        /// </summary>
        protected override void SendWinMessage(long count, double freeSpinsAmount) {

            if (!SlotStateListener.IsFreeSpins) {
                base.SendWinMessage(count, freeSpinsAmount);
            }
        }

    }

}
