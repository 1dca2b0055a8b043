/*
 * During environment processing, builds the Santa jackpot action plan builder and stores it as the
 * machine's action plan builder. The fast-cash line animator shares the builder's reel engine,
 * line model, animation name and line renderer. Anticipator, wild and feature activators come from
 * the environment, and the wild icons, wild enumerator and bonus parameters come from the graphics
 * slot parameters.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot77;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot103
{
	internal class JekyllsSantaJackpotActionPlanBuilderComponent : BaseActionPlanBuilderComponent
	{
		public override void ProcessEnvironment()
		{
			var abstractActionPlanBuilder = CreateActionPlanBuilder(MachineEnvironment);
			MachineEnvironment.AbstractActionPlanBuilder = abstractActionPlanBuilder;
		}

		private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment)
		{
			var fastCasnAnimator = new JekyllsJackpotFastCashLineAnimator(
				MachineEnvironment.ReelEngine, MachineEnvironment.LineModel, MachineEnvironment.AnimationName, MachineEnvironment.LineRenderObject);
			// The as cast passes null for the bonus parameters if the graphics parameters don't
			// implement ICustomBonusGraphicsSlotParams.
			var builder = new JekyllsSantaJackpotActionPlanBuilder(MachineEnvironment.ReelEngine,
				MachineEnvironment.LineModel, MachineEnvironment.LineRenderObject,
				MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator,
				MachineEnvironment.WildActivator, MachineEnvironment.FeatureActivator,
				_graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator,
				_graphicsSlotParams as ICustomBonusGraphicsSlotParams, fastCasnAnimator);
			return builder;
		}
	}
}
