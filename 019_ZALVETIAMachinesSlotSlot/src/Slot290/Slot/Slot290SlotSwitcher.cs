/*
 * Builds the mode switching setup for this slot from configuration. Initialize turns each
 * configured entry into a SlotActivationController and adds it to the base class's
 * ActivationControllers, so it must run before the base class uses them. Each controller gets the
 * entry's game mode, the scene nodes found for that mode, the reel engines picked by index, and
 * the active and inactive state names.
 */
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.SlotSwitch;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot290.Slot
{
	public class Slot290SlotSwitcher : MultiModeSlotSwitcherBase
	{
		private readonly ISlot290SwitcherConfig _config;
		private readonly ISlotSceneProvider _slotSceneProvider;
		private readonly IMultiReelEngine _reelEngines;

		public Slot290SlotSwitcher(
			ISlot290SwitcherConfig config,
			ISlotSceneProvider slotSceneProvider,
			IMultiReelEngine reelEngines)
		{
			_config = config;
			_slotSceneProvider = slotSceneProvider;
			_reelEngines = reelEngines;
		}

		public override void Initialize()
		{
			foreach (var slotSwitcherConfig in _config.SlotSwitchers)
			{
				ActivationControllers.Add(CreateSlotActivationController(slotSwitcherConfig));
			}
		}

		private SlotActivationController CreateSlotActivationController(SlotSwitcherConfig switcherConfig)
		{
			return new SlotActivationController(
				switcherConfig.GameMode,
				GetSlotObjects(switcherConfig.GameMode),
				switcherConfig.EngineIndexes.Select(i => _reelEngines.ReelEngines[i]).ToArray(),
				switcherConfig.ActiveState,
				switcherConfig.InactiveState);
		}

		private ControlNode[] GetSlotObjects(int engineIndex)
		{
			// The id is built from the value passed in, which is the game mode; mode 2 gives
			// "slot_2".
			var id = $"slot_{engineIndex}";
			return _slotSceneProvider.SlotScene.FindById<ControlNode>(id).GetArray();
		}
	}
}
