/*
 * Replaces the base free-spin line action with an empty action, so no win-line animation is built
 * during free spins, while the rest of the base free-spin behaviour stays.
 */
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Scale;
using Evtero.Actions;
using Evtero.Actions.Interval;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Action.Animation
{
	internal class Slot409MultiEngineScaleFreeSpinAnimationComponent :
		MultiEngineScaleFreeSpinAnimationComponent
	{
		protected override AbstractIntervalAction BuildFreeSpinLineAction(SpinResponse r, ISpinConfig spinConfig)
		{
			return new EmptyIntervalAction();
		}
	}
}
