/*
 * Picks a win tier when the component runs and drives the node named "blink" through state machine
 * events. Load stores the scene and Initialize finds the node in it, so both must come before Run
 * or Handle. A MegaWinComponent message ranks above a BigWinComponent message, a positive win
 * amount in the current stop response counts as small, and with no win nothing is posted. Each
 * tier event follows the default pattern event, and an Accelerate message posts only the default
 * pattern.
 */
using Evtero.Components;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using Slots.Common;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
	internal class SweetDoublesExtraWinComponent : EnvironmentComponent, Components.IRunnerComponent, IListener<Accelerate>
	{
		private const string DEFAULT_PATTERN = "default";

		private GameComponent _slotScene;
		private ControlNode _blinkAnimation;

		public override void Load(SlotCommon.LoadContext context)
		{
			_slotScene = context.Scene;
		}

		public override void Initialize()
		{
			_blinkAnimation = _slotScene.BfSearch<ControlNode>("blink");
		}

		public override void Subscribe()
		{
			MachineEnvironment.EventAggregator.AddListener(this);
		}

		public override void Unsubscribe()
		{
			MachineEnvironment.EventAggregator.RemoveListener(this);
		}

		public void Run(Awaiter<bool> awaiter)
		{
			var type = SweetDoublesWinState.None;
			if (CommunicationComponentsManager.GetMessage("MegaWinComponent") != null)
			{
				type = SweetDoublesWinState.Mega;
			}
			else if (CommunicationComponentsManager.GetMessage("BigWinComponent") != null)
			{
				type = SweetDoublesWinState.Big;
			}
			else if (GameStateMachine.Stop.CurrentResponse.WinAmount > 0)
			{
				type = SweetDoublesWinState.Small;
			}

			if (type != SweetDoublesWinState.None)
			{
				_blinkAnimation.PostStateMachineEvent(DEFAULT_PATTERN);
				_blinkAnimation.PostStateMachineEvent(type.GetName());
			}
		}

		public void Handle(Accelerate message)
		{
			_blinkAnimation.PostStateMachineEvent(DEFAULT_PATTERN);
		}
	}
}
