/*
 * Runs on every entry into the parameterised MakeRequest state, once Subscribe has hooked the
 * handler and until Unsubscribe removes it. It inspects the middle reel of the incoming response's
 * view reels. When that reel passes the check, it writes icon 12 into the first three cells of the
 * middle reel of sub-engine 0's view reels.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
	public class Slot200IconCorrector : EnvironmentComponent
	{
		private const int MiddleReelIndex = 2;

		public override void Subscribe()
		{
			base.Subscribe();
			GameStateMachine.MakeRequest.ParamedEntered += MakeRequestParamedEntered;
		}

		private void MakeRequestParamedEntered(SpinResponse current, SpinResponse previous)
		{
			CorrectReels(current.ViewReels);
		}

		public override void Unsubscribe()
		{
			// Guards the case where Unsubscribe runs without a state machine, so removing the
			// handler does not throw.
			if (GameStateMachine != null)
			{
				GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestParamedEntered;
			}
			base.Unsubscribe();
		}

		private void CorrectReels(List<List<int>> viewReels)
		{
			List<int> source = viewReels[MiddleReelIndex];
			// The cells are compared with MiddleReelIndex itself, so the check passes only when
			// every cell on reel 2 holds 2. TrueForAll also passes on an empty reel.
			if (source.TrueForAll((int x) => x == MiddleReelIndex))
			{
				// The write goes to the response holder's sub view reels, not to the list passed
				// in. The cast throws if the environment is not a MultiEngineMachineEnvironment.
				List<List<int>> list = ((MultiEngineMachineEnvironment)MachineEnvironment).MultiResponseHolder.SubViewReels[0];
				list[MiddleReelIndex][0] = 12;
				list[MiddleReelIndex][1] = 12;
				list[MiddleReelIndex][2] = 12;
			}
		}
	}
}
