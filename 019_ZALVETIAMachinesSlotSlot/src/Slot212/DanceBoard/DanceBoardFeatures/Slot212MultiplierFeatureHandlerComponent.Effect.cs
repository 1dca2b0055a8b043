using System;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard.DanceBoardFeatures
{
	/// <summary>
	/// The multiplier's effect: its popup, shown over the game, runs through the multipliers of the spin's WIN_MULTIPLIER
	/// feature and stops on the last, the one won (a reading: no file tells the order of the feature's values).
	/// </summary>
	partial class Slot212MultiplierFeatureHandlerComponent
	{
		private AbstractIntervalAction GetMultiplierAction()
		{
			var values = LastResponse.GetFeatureValues<int>("WIN_MULTIPLIER");
			_popup.FakeValues = values.Take(Math.Max(values.Count - 1, 0)).ToList();
			_popup.WinValue = values.LastOrDefault();
			_popup.Reset();
			// Shown over the game (through its bridge) while it runs, and taken off once it has stopped on the one won.
			MachineEnvironment.GameScene.AddChild(_popup.BridgeNode);
			return new SequenceInterval(_popup.GetAnim(), new FuncIntervalAction(() => MachineEnvironment.GameScene.RemoveChild(_popup.BridgeNode, ComponentRemoveMode.SetDirty)));
		}
	}
}
