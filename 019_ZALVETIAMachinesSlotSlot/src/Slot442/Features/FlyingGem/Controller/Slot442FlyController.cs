/*
 * Animates gems flying from their reel positions to one of two target nodes, then shows the
 * matching hit node. For each icon it creates a fly control in the fly holder, starts the gem
 * entity's animation and schedules the flight; all of these run in parallel with a sound. Once
 * every flight has finished, the holder is emptied. The first scatter icon id in the config maps
 * to the 11 target and hit nodes and any other id to the 12 nodes, all on the configured regular
 * reel engine.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.FlyingGem.Controller
{
    using global::ReelsEngine.V2ToV3Migration;
    using Actions;
    using ZALVETIA.Machines.Core;
    using ZALVETIA.Machines.Core.BaseGame;
    using ZALVETIA.Machines.Core.Sounds;
    using ZALVETIA.Machines.Shared;
    using ZALVETIA.Machines.Shared.Maas.Providers;
    using ZALVETIA.Machines.Shared.Slot.MultiEngine;
    using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
    using ZALVETIA.Machines.Slot.Scene;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
    using ZALVETIA.Machines.Slot.Slot.Slot442.Features.FlyingGem.Ui;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Entities;
    using Evtero.Ext;
    using Evtero.Scene.V3;
    using Slots.Common.Helpers;
    using Slots.Common.Machines.Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public class Slot442FlyController
    {
        /// <summary>
        /// Equals the 625 ms FlyDuration of the fly object control, so a hit node's show event is
        /// posted as its first flight lands.
        /// </summary>
        private const int FlyAnimationDelay = 625;

        private const string FlyHolderNode = "fly_holder";
        private const string FlyTarget11Node = "fly_target_11";
        private const string HitTarget11Node = "hit_11";

        private const string FlyTarget12Node = "fly_target_12";
        private const string HitTarget12Node = "hit_12";

        private const string FlySoundControlNode = "fly_sound";
        private readonly ISlotUiControlFactory _slotUiControlFactory;
        private readonly IMultiReelEngine _reelEngines;
        private readonly Slot442MainConfig _config;
        /// <summary>
        /// Parent for the fly controls created in each run; ClearHolder removes all of its children
        /// after the flights or on cancellation.
        /// </summary>
        private readonly Lazy<ContainerNode> _flyHolder;
        private readonly Lazy<ContainerNode> _flyTarget11;
        private readonly Lazy<ContainerNode> _hitTarget11;
        private readonly Lazy<ContainerNode> _flyTarget12;
        private readonly Lazy<ContainerNode> _hitTarget12;
        private readonly Lazy<SoundPlayerNode> _flySoundNode;
        private readonly IFramePulse _framePulse;

        public Slot442FlyController(ISlotSceneProvider sceneProvider, ISlotUiControlFactory slotUiControlFactory, IMultiReelEngine reelEngines, Slot442MainConfig config, IFramePulse framePulse)
        {
            _slotUiControlFactory = slotUiControlFactory;
            _reelEngines = reelEngines;
            _config = config;
            _framePulse = framePulse;
            _flyHolder = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(FlyHolderNode));
            _flyTarget11 = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(FlyTarget11Node));
            _hitTarget11 = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(HitTarget11Node));
            _flyTarget12 = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(FlyTarget12Node));
            _hitTarget12 = new Lazy<ContainerNode>(() => sceneProvider.SlotScene.FindById<ContainerNode>(HitTarget12Node));
            _flySoundNode = new Lazy<SoundPlayerNode>(() => sceneProvider.SoundScene.FindById<ControlNode>(FlySoundControlNode).ExtractSound());
        }

        public async Task FlyIconsAnimationAsync(IList<IconIndex> flyingIcons, CancellationToken token)
        {
            try
            {
                // The sound starts together with the flights because everything in this list runs
                // as one parallel action.
                List<AbstractIntervalAction> flyActions = new List<AbstractIntervalAction>()
                {
                    Utils.GetPlaySoundAnimation(_flySoundNode.Value),
                };

                IReelEngine engine = GetReelEngine(_config.ParamsConfig.RegularEngineIndex);
                // Each flag lets only the first gem of its kind schedule a hit, so three
                // first-scatter gems post the hit_11 show event once, 625 ms in, not three times.
                bool isGreenHit = false;
                bool isOrangeHit = false;
                foreach (IconIndex iconIndex in flyingIcons)
                {
                    var flyController = await new DefaultUiControlProvider<Slot442FlyObjectControl>(_slotUiControlFactory)
                        .CreateUiControlAsync(engine.GetIconTopLeftPosition(iconIndex.AsPoint()), token, iconIndex.DrawableIndex.ToString());
                    _flyHolder.Value.AddChild(flyController);

                    AbstractNode destinationNode = GetDestination(iconIndex.DrawableIndex);
                    // Takes the entity at this reel and line from the same regular engine; its
                    // "anim" animation starts only when the action runs.
                    Entity gemEntity = GetReelEngine(_config.ParamsConfig.RegularEngineIndex).GetForceStopedEntity(iconIndex.Reel, iconIndex.Line);
                    var gemAnimationActions = new List<AbstractIntervalAction>();
                    gemAnimationActions.Add(new FuncIntervalAction(() =>
                            {
                                engine.StartAnimation(gemEntity, "anim");
                            }
                        )
                    );

                    // The control is its own origin, so it moves from its own center to the
                    // destination's center.
                    gemAnimationActions.Add(flyController.FlyAnimation(flyController, destinationNode));
                    if (!isGreenHit && iconIndex.DrawableIndex == _config.Icons.ScatterIcons.First())
                    {
                        gemAnimationActions.Add(new SeriesAction(
                                new DelayAction(FlyAnimationDelay),
                                new FuncIntervalAction(() =>
                                    {
                                        _hitTarget11.Value.PostStateMachineEvent("show");
                                    }
                                )
                            )
                        );
                        isGreenHit = true;
                    }

                    // When ScatterIcons has a single entry, First and Last are equal, so one gem
                    // can schedule both hit events.
                    if (!isOrangeHit && iconIndex.DrawableIndex == _config.Icons.ScatterIcons.Last())
                    {
                        gemAnimationActions.Add(new SeriesAction(
                                new DelayAction(FlyAnimationDelay),
                                new FuncIntervalAction(() =>
                                    {
                                        _hitTarget12.Value.PostStateMachineEvent("show");
                                    }
                                )
                            ));
                        isOrangeHit = true;
                    }

                    // For each gem, the animation start, the flight and the optional delayed hit
                    // run side by side, and the gems also run in parallel with each other.
                    flyActions.Add(new ParallelInterval(gemAnimationActions));
                }

                // The series waits for the longest flight before clearing, so all fly controls are
                // removed at the same moment.
                await _framePulse.StartActionAsync(new SeriesAction(
                        new ParallelInterval(flyActions),
                        ClearHolder()), token)
                    .WithCancellation(token);
            }
            catch (OperationCanceledException)
            {
                // On cancellation the holder is still cleared so no fly objects stay on screen;
                // this start does not take the cancelled token.
                await _framePulse.StartActionAsync(ClearHolder(), CancellationToken.None);
                return;
            }
            catch (Exception)
            {
                // Any other exception ends the method without a rethrow, and this path does not
                // clear the holder.
                return;
            }
        }

        private AbstractNode GetDestination(int gemIconIndex)
        {
            // Only an exact match with the first scatter id goes to target 11; every other id,
            // including ids outside ScatterIcons, goes to target 12.
            return gemIconIndex == _config.Icons.ScatterIcons.First() ? _flyTarget11.Value : _flyTarget12.Value;
        }

        private IReelEngine GetReelEngine(int engineIndex) => _reelEngines.ReelEngines[engineIndex];

        private AbstractIntervalAction ClearHolder()
        {
            return new FuncIntervalAction(() => _flyHolder.Value.RemoveAllChildren());
        }
    }
}
