/*
 * Builds the Slot86 action planner. Load stores the game scene when it is a GraphicsSlotGame over
 * BaseReelsGame. ProcessEnvironment then replaces the environment's AbstractActionPlanBuilder with
 * a Slot86ActionPlanBuilder, fed from environment services, wild settings and that scene.
 */
using ReelsEngine.BaseGame;

using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot86 {
	internal class Slot86ActionPlanBuilderComponent : EnvironmentComponents.BaseActionPlanBuilderComponent {
		GraphicsSlotGame<BaseReelsGame> _currentSlot;

		public override void Load(ZALVETIA.Machines.Slot.SlotCommon.LoadContext context) {
			base.Load(context);
			// The as cast leaves the field null for any other scene type, and ProcessEnvironment
			// passes that null on.
			_currentSlot = context.GameScene as GraphicsSlotGame<BaseReelsGame>;
		}

		public override void ProcessEnvironment() {
			MachineEnvironment.AbstractActionPlanBuilder = new Slot86ActionPlanBuilder(
				MachineEnvironment.ReelEngine,
				MachineEnvironment.LineModel,
				MachineEnvironment.LineRenderObject,
				MachineEnvironment.AnimationName,
				MachineEnvironment.AnticipatorActivator,
				MachineEnvironment.WildActivator,
				MachineEnvironment.FeatureActivator,
				_graphicsSlotParams.WildIcons,
				_graphicsSlotParams.WildEnumerator,
				_currentSlot
				);

		}

	}
}
