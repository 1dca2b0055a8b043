/*
 * Restores expanded wilds each time the game state machine enters its init-game state, by having
 * the nudge controller rebuild them. Subscribe attaches the handler to that state's Entering event
 * and Unsubscribe detaches the same handler, so the two calls must be paired. Both skip the event
 * wiring when no state machine was injected, but they still call the base class.
 */
using ZALVETIA.Machines.Core.BaseGame.GenericStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot408.NudgeIcons;
using Evtero.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Action.BaseGame
{
	public class Slot408WildsInitComponent : SlotComponent
	{
		private readonly IGameStateMachine<SpinResponse> _gameStateMachine;
		private readonly Slot408NudgeController _nudgeController;

		public Slot408WildsInitComponent(IGameStateMachine<SpinResponse> gameStateMachine, Slot408NudgeController nudgeController)
		{
			_gameStateMachine = gameStateMachine;
			_nudgeController = nudgeController;
		}

		public override void Subscribe()
		{
			if (_gameStateMachine != null)
			{
				_gameStateMachine.GetInitGame().Entering += GetInitGameEntering;
			}
			base.Subscribe();
		}

		public override void Unsubscribe()
		{
			if (_gameStateMachine != null)
			{
				_gameStateMachine.GetInitGame().Entering -= GetInitGameEntering;
			}
			base.Unsubscribe();
		}

		private void GetInitGameEntering()
		{
			// Runs on every entry into the init state, not only the first one, so
			// RestoreExpandedWilds is called again on each such entry.
			_nudgeController.RestoreExpandedWilds();
		}
	}
}
