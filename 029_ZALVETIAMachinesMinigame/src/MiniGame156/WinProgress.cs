/*
 * Turns each response's level amount into a WinResult and adds one to the counter at that result's
 * id, so counts accumulate over every call.
 */
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.MiniGame156
{
	internal class WinProgress : MiniGameWinProgress
	{
        public WinProgress(int stepsCount) : base(stepsCount)
        {
        }

        public override IMiniGameWinResult Readin(BonusLevelResponse response)
        {
            // The level amount is truncated to int first; a value WinResult does not know throws
            // ArgumentException.
            var winValue = (int)response.levelAmount;

            WinResult result = WinResult.Parse(winValue);

            _steps[result.Id]++;

            return result;
		}
	}
}
