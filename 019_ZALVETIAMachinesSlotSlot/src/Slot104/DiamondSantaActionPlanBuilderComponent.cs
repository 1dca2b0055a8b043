/*
 * Environment component that builds the game 104 action-plan builder and installs it as the
 * machine environment's AbstractActionPlanBuilder. Load must run before ProcessEnvironment because
 * the stored load context supplies the scene that the splash animation is created on. The splash
 * animation gets the wild icon indexes and a lines map over the reel engine's config, and is then
 * handed to the builder together with the environment's engine, line model, renderer and
 * activators.
 */
using System.Linq;
using Evtero.Actions;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot104
{
    internal class DiamondSantaActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        /// <summary>
        /// Set in Load; until then it is null, and ProcessEnvironment would throw when reading its
        /// Scene.
        /// </summary>
        LoadContext _loadContext;


        public override void Load(LoadContext context)
        {
            base.Load(context);
            _loadContext = context;
        }

        public override void ProcessEnvironment()
        {
            var actionPlanBuilder = CreateActionPlanBuilder(MachineEnvironment);
            MachineEnvironment.AbstractActionPlanBuilder = actionPlanBuilder;
        }

        private AbstractActionPlanBuilder CreateActionPlanBuilder(GameEnvironment environment)
        {
            var wildIcons = _graphicsSlotParams.WildIcons.Select(x => x.IconIndex).ToList();
            // The scene is cast with as, so a scene that is not a SceneObject reaches the splash
            // animation as null instead of throwing here.
            var splashLineAnimation = new DiamondSantaSplashLineAnimation(_loadContext.Scene as SceneObject, environment.ReelEngine, wildIcons, new DiamondSantaLinesMap(environment.ReelEngine.ReelConfig));
            return new DiamondSantaActionPlanBuilder(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName,
                environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, _graphicsSlotParams.WildIcons,
                _graphicsSlotParams.WildEnumerator, splashLineAnimation);
        }
    }
}
