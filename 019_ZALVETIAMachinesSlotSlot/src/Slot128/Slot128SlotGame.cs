/*
 * Suppresses the base win message for any spin whose win lines include a fast cash line, judged by
 * Slot128FastCashComponent.IsFastCashLine; all other spins send it through the base class.
 */
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
	public class Slot128SlotGame<T> : GraphicsSlotGame<T> where T : BaseReelsGame
	{
		public Slot128SlotGame(GraphicsSlotGameParams slotGameParams)
			: base(slotGameParams)
		{
		}

		protected override void SendWinMessage(long count, double freeSpinsAmount)
		{
            if (!ResponseWrapper.SpinResult.winLines.Any(Slot128FastCashComponent.IsFastCashLine))
			{
                base.SendWinMessage(count, freeSpinsAmount);
            }
		}

    }
}
