using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>
    /// The action plans of a multi-engine slot whose engines are its view's parts (the 355 family's cells; registered by
    /// 417's module): the reels game's spin starts every engine that plays with the slot's, and stops each of them on its
    /// part of the view, one after another (each once its reels have stopped), as the multi-engine spin animations do; its
    /// win lines play on the engine over the whole view (417's animation engine, on which its own line actions play).
    /// </summary>
    public class MultiEngineActionPlanBuilderComponent : BaseActionPlanBuilderComponent
    {
        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            MachineEnvironment.AbstractActionPlanBuilder = new MultiEngineActionPlanBuilder((MultiEngineMachineEnvironment)MachineEnvironment,
                _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator);
        }

        private sealed class MultiEngineActionPlanBuilder : BaseActionPlanBuilder
        {
            private readonly MultiEngineMachineEnvironment _environment;

            public MultiEngineActionPlanBuilder(MultiEngineMachineEnvironment environment, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
                : base(environment.ReelEngine, environment.LineModel, environment.LineRenderObject, environment.AnimationName,
                    environment.AnticipatorActivator, environment.WildActivator, environment.FeatureActivator, wildIcons, wildEnumerator)
            {
                _environment = environment;
            }

            private IReadOnlyList<ZALVETIA.Machines.Core.ReelEngine> Engines => _environment.MultiReelEngines.ReelEngines;

            /// <summary>
            /// The win lines' plans, on the engine over the whole view (the animation engine) with its lines; none where no
            /// engine covers the view.
            /// </summary>
            private BaseActionPlanBuilder WholeViewBuilder
            {
                get
                {
                    // The view: what the engines' parts cover together (a mapping's view size is the slot's for some machines,
                    // the engine's own for others, as 424's).
                    var mappings = _environment.MultiSlotParams.ReelMappings;
                    var width = mappings.Max(mapping => mapping.Bounds.X + mapping.Bounds.Width);
                    var height = mappings.Max(mapping => mapping.Bounds.Y + mapping.Bounds.Height);
                    var whole = mappings.FindIndex(mapping => mapping.Bounds.X == 0 && mapping.Bounds.Y == 0
                        && mapping.Bounds.Width == width && mapping.Bounds.Height == height);
                    return whole < 0 ? null : new BaseActionPlanBuilder(Engines[whole], _environment.MultiSlotParams.MultiLineModels[whole],
                        lineRenderer, animationName, null, null, null, WildIcons, WildEnumerator);
                }
            }

            public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
                IReelSoundModel sounds) =>
                WholeViewBuilder?.BuildRegularLineAnimation(winLines, viewReels, config, sounds) ?? new EmptyIntervalAction(0);

            public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
                IReelSoundModel sounds) =>
                WholeViewBuilder?.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds) ?? new EmptyIntervalAction(0);

            public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
                IReelSoundModel sounds) =>
                WholeViewBuilder?.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds) ?? new EmptyIntervalAction(0);

            public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
                IAnticipationConfig anticipatorConfig, IReelSoundModel sounds) =>
                WholeViewBuilder?.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds) ?? new EmptyIntervalAction(0);

            public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
                IAnticipationConfig anticipatorConfig, IReelSoundModel sounds) =>
                WholeViewBuilder?.BuildBonusLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds) ?? new EmptyIntervalAction(0);

            public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
            {
                return new ParallelInterval(base.BuildStartSpinPlan(config, sounds, anticipatorConfig), Engines.CreateAllEnginesParallelAction(i =>
                    Engines[i] == engine
                        ? new EmptyIntervalAction(0)
                        : ActionPlans.Spin.SpinStart(Engines[i], config.SpinStartDelay, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration)));
            }

            public override AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels, IAnticipationConfig anticipationConfig,
                ISpinConfig spinConfig, IReelSoundModel sounds)
            {
                var mappings = _environment.MultiSlotParams.ReelMappings;
                return new SequenceInterval(
                    Engines.CreateAnticipationAllEnginesSeriesAction(null, i =>
                    {
                        var part = mappings[i].ExtractSubViewReels(viewReels);
                        var stopped = ActionPlans.Spin.WaitForSlotStop(Engines[i]);
                        return new SequenceInterval(ActionPlans.Spin.ReelAction(Engines[i].ReelConfig.ReelCount, spinConfig.SpinStopDelay, reel =>
                        {
                            Engines[i].Stop(reel, part[reel]);
                            sounds.GetStopReelSound()?.Play();
                        }), stopped);
                    }),
                    ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound()));
            }
        }
    }
}
