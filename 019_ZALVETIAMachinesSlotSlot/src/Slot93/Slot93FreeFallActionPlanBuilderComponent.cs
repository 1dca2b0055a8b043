/*
 * Plugs the Slot93 free-fall action plan builder into the machine environment. Load keeps the
 * reels game's config, which ProcessEnvironment then needs. ProcessEnvironment builds the builder
 * from the environment's engine, renderers, activators and event aggregator, plus the shared
 * feature component and the graphics parameters' wild icons and enumerator. It stores the result
 * as the environment's action plan builder.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot57;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93FreeFallActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        private IGameConfig _gameConfig;
		private readonly Slot93FeatureComponent _slot93FeatureComponent;

		public Slot93FreeFallActionPlanBuilderComponent(Slot93FeatureComponent slot93FeatureComponent)
		{
			_slot93FeatureComponent = slot93FeatureComponent;
		}

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _gameConfig = context.ReelsGame.GameConfig;
        }

        public override void ProcessEnvironment()
        {
            // The builder takes its engine through another as cast, to Slot93FreeFallReelsEngine,
            // so the environment's reel engine must be of that type. The fall delay passed is 200
            // and the reels delay 0.
            var engine = MachineEnvironment.ReelEngine as FreeFallReelsEngine;
            MachineEnvironment.AbstractActionPlanBuilder = new Slot93FreeFallActionPlanBuilder(engine, MachineEnvironment.LineModel,
                    MachineEnvironment.LineRenderObject, MachineEnvironment.AnimIconRenderObject,
                    MachineEnvironment.AnimationName, 200, 0, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
                    MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, 
					_gameConfig, _slot93FeatureComponent, MachineEnvironment.EventAggregator);
        }
    }
}
