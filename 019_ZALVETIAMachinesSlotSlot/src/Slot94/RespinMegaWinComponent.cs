/*
 * Runs the mega-win presentation only when the win strictly exceeds bet times lines times 12; for
 * example, bet 2 on 10 lines needs more than 240.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	internal class RespinMegaWinComponent : ZALVETIA.Machines.Slot.ExtraWinsComponents.MegaWinComponent
	{
		private const int MIN_WIN_FACTOR = 12;

		public override void Run(Awaiter<bool> awaiter)
		{
			SpinResult spinResult = _responseWrapper.SpinGameResponse.spinResult;
			if(spinResult.winAmount > (spinResult.bet.value) * (spinResult.linesCount) * MIN_WIN_FACTOR)
			{
				base.Run(awaiter);                    
			}
		}
	}
}
