/*
 * Installs the Slot114 big-video action plan builder after the base component has run.
 * ProcessEnvironment creates a BigVideoActivator and a super-stack detector built from the slot's
 * row and column counts and the wild icon indices. It then stores a
 * Slot114BigVideoActionPlanBuilder in MachineEnvironment. Because this assignment comes after
 * base.ProcessEnvironment, it replaces any builder the base step stored.
 */
using System.Linq;
using ZALVETIA.Machines.Slot.Common.SuperStack;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot114;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot114
{
	internal class Slot114BigVideoActionPlanBuilderComponent : BigVideoActionPlanBuilderComponent
	{
		public override void ProcessEnvironment()
		{
			base.ProcessEnvironment();
			var bigVideoActivator = new BigVideoActivator(MachineEnvironment.ReelEngine, _context, _bigVideoHolder);
			// The wild icon descriptors are reduced to their IconIndex values for the detector.
			var _stackDetector = new ViewReelsSuperStackDetector(new Evtero.Size(_graphicsSlotParams.SlotRows, _graphicsSlotParams.SlotRows), new Evtero.Size(_graphicsSlotParams.SlotColumns, _graphicsSlotParams.SlotRows), _graphicsSlotParams.WildIcons.Select(i => i.IconIndex).ToList());
			MachineEnvironment.AbstractActionPlanBuilder = new Slot114BigVideoActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
				MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons,
				_graphicsSlotParams.WildEnumerator, MachineEnvironment.GetGameStateMachine<ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse>>(), MachineEnvironment.IconModel, bigVideoActivator, _stackDetector);
		}
	}
}
