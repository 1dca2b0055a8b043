/*
 * Runs the chest part of a progressive feature. For each chest, every cell in the current response
 * showing that chest's wild id starts its icon animation and sends a coins object flying to the
 * chest. Each such cell is then swapped for a replacement wild, while the chest plays its update,
 * reparses its progressive state, shows its win animation and sets its step. Initialize must run
 * before Run, because it caches the reel engine, the drawable index component and the wild sound,
 * and it creates the chests. Progressive-completed and bonus-canceled messages reset all chests
 * from a response.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Actions;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.SlotCommon.Slot237;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils.Machines;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Events;
using Index = Evtero.Entities.Index;
using Evtero.Ext;
using Evtero.Ext.Actions;
using Evtero.Fsm;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot237.Progressive
{
    internal class Slot237ProgressiveChestComponent : ListenerSlotComponent, IListener<ProgressiveBonusCompleted>, IListener<BonusCanceled>,
        IListener<Slot237Events.BonusEnded>, IRunnerComponent
    {
        /// <summary>
        /// This is the delay given to DelayAction between starting a wild's icon animation and
        /// launching its flying object.
        /// </summary>
        private const int DelayBeforeFly = 750;
        /// <summary>
        /// This delay is counted from the start of the substitution phase, which begins only after
        /// all of that chest's flights have finished.
        /// </summary>
        private const int DelayBeforeSubstitute = 200;
        private const string FlyObjectName = "slot/coins.object";

        private readonly Slot237Config _slotConfig;
        private readonly Slot237IconReplaceRule _iconReplaceRule;
        private readonly List<Slot237Chest> _chests = new List<Slot237Chest>();

        private ReelEngine _reelEngine;
        private Index _drawableIndex;
        private SoundPlayerNode _wildSound;

        public Slot237ProgressiveChestComponent(Slot237Config slotConfig, Slot237IconReplaceRule iconReplaceRule)
        {
            _slotConfig = slotConfig;
            _iconReplaceRule = iconReplaceRule;
        }

        public override void Initialize()
        {
            base.Initialize();

            _reelEngine = MachineEnvironment.ReelEngine;
            _drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);

            _wildSound = MachineEnvironment.SoundsScene.FindById<AbstractNode>("wild_sound").GetSound();

            var chestHolder = MachineEnvironment.SlotScene.FindById<AbstractNode>("chests");
            // One chest is created per entry of ChestProgressiveIds. ChestWildIds is read with the
            // same index, so it must be at least as long.
            for (int i = 0; i < _slotConfig.Slot.ChestProgressiveIds.Length; i++)
            {
                var chestIndex = i;
                var progressiveId = _slotConfig.Slot.ChestProgressiveIds[chestIndex];
                var wildId = _slotConfig.Slot.ChestWildIds[chestIndex];
                var flyingObjectActivator = CreateFlyingObjectActivator(chestIndex);
                var chest = CreateChest(chestHolder, MachineEnvironment.SoundsScene, flyingObjectActivator, chestIndex, progressiveId, wildId);
                _chests.Add(chest);
            }

            // Chests take their progressive states from the start-game response first, and only
            // then set their step.
            ParseProgressiveStates(StartGameResponse);
            SetChestStep();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.EndFreeSpinToIdle.Triggered += OnFreeSpinsEnded;
        }

        public override void Unsubscribe()
        {
            // The null check lets Unsubscribe run even when GameStateMachine has not been set.
            if (GameStateMachine != null)
            {
                GameStateMachine.EndFreeSpinToIdle.Triggered -= OnFreeSpinsEnded;
            }
            
            base.Unsubscribe();
        }

        private Slot237Chest CreateChest(AbstractNode chestHolder, GameComponent soundScene, Slot125FlyingObjectActivatorBase flyingObjectActivator, int chestId, int progressiveId, int wildId) =>
            new Slot237Chest(chestHolder, soundScene, flyingObjectActivator, chestId, progressiveId, wildId);

        private Slot125FlyingObjectActivatorBase CreateFlyingObjectActivator(int chestId)
        {
            // This explicit cast throws InvalidCastException if the environment is not a
            // MultiEngineMachineEnvironment. Its reel engines are handed to the activator.
            var multiEngineMachineEnvironment = (Machines.Slot.MultiEngine.MultiEngineMachineEnvironment)MachineEnvironment;
            
            // All chests share the "fly_holder" wrap holder, but each has its own target. For
            // example, chest 2 flies to "coins_holder_2".
            return new Slot125FlyingObjectActivatorBase(
                MachineEnvironment.SlotScene,
                MachineEnvironment.Game,
                MachineEnvironment.ResourceFactory,
                multiEngineMachineEnvironment.MultiReelEngines.ReelEngines,
                FlyObjectName,
                MachineEnvironment.SlotParams.SceneVersion,
                "fly_holder",
                "coins_holder_" + chestId);
        }

        private void OnFreeSpinsEnded(Event e)
        {
        }

        public void Handle(ProgressiveBonusCompleted message)
        {
            // Progressive completion resets the chests from the last spin result in the start-game
            // data, converted to the internal response form.
            var response = SpinResponseProvider.ToInternalSpinRespone(message.StartGame.lastSpinResult);

            ResetChests(response);
        }
        
        public void Handle(BonusCanceled message)
        {
            // Cancellation resets the chests from the stored start-game response.
            ResetChests(StartGameResponse);
        }

        private void ResetChests(SpinResponse response)
        {
            // Every chest is reset before any chest parses the response, and steps are set last.
            _chests.ForEach(x=>x.ResetChest());
            _chests.ForEach(x=>x.ParseProgressiveStates(response));
            SetChestStep();
        }
        
        public void Handle(Slot237Events.BonusEnded message)
        {
            // The bonus win is added to FreeSpinsAmount only when the previous response had free
            // spins and the current one has none. If either response is null, the lifted
            // comparison is false and nothing changes.
            if (PreviousResponse?.FreeSpins.Count > 0)
            {
                if (CurrentResponse?.FreeSpins.Count == 0)
                {
                    CurrentResponse.FreeSpinsAmount += message.WinAmount;
                }
            }
        }

        /// <summary>
        /// Walks ViewReels reel by reel and row by row, collecting each cell whose icon equals
        /// iconId in that order. It returns an empty list when no cell matches.
        /// </summary>
        private List<ReelsEngine.BaseGame.IconIndex> GetWildIcons(SpinResponse response, int iconId)
        {
            var icons = new List<ReelsEngine.BaseGame.IconIndex>();
            for (int reel = 0; reel < response.ViewReels.Count; reel++)
            {
                for (int row = 0; row < response.ViewReels[reel].Count; row++)
                {
                    var icon = response.ViewReels[reel][row];
                    if (iconId == icon)
                    {
                        icons.Add(new ReelsEngine.BaseGame.IconIndex(reel, row, icon, true));
                    }
                }
            }

            return icons;
        }

        private void ParseProgressiveStates(SpinResponse response) => _chests.ForEach(x => x.ParseProgressiveStates(response));

        private void SetChestStep() => _chests.ForEach(x=>x.SetChestStep());

        private void Substitute(int reel, int line, int id)
        {
            // Swaps the stopped entity at the cell for id. It also sets the drawable index on the
            // force-stopped entity when one exists there.
            var index = _reelEngine.GetStopedIconIndex(reel, line);
            _reelEngine.SubstituteEntity(reel, line, index, id, false);
            _reelEngine.GetForceStopedEntity(reel, line)?.Set(_drawableIndex, id);
        }

        private void RemoveSubstitutedIcons()
        {
            // All reel animations are stopped before the entities carrying the substitute marker
            // are removed.
            _reelEngine.StopAllAnimations();
            _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
        }

        private void StartAnimationOnIcon(ReelsEngine.BaseGame.IconIndex icon)
        {
            var entity = _reelEngine.GetStopedEntity(icon.Reel, icon.Line);
            _reelEngine.StartAnimation(entity, String.Empty);
        }

        /// <summary>
        /// Builds one sequence per chest from CurrentResponse and runs them all in parallel. The
        /// wild sound is added only when at least one chest found a wild.
        /// </summary>
        private AbstractIntervalAction GetAnimationActions()
        {
            var hasWild = false;
            var tasks = new List<AbstractIntervalAction>();
            foreach (var chest in _chests)
            {
                var wilds = GetWildIcons(CurrentResponse, chest.WildId);
                var flyinWildActions = new List<AbstractIntervalAction>();
                var substituteActions = new List<AbstractIntervalAction>();

                foreach (var wild in wilds)
                {
                    // The wait holds the fly sequence until the activator's onFinish callback sets
                    // Skip. This way the sequence lasts as long as the flight itself.
                    var waitAction = new WaitAction();

                    var flyingActionSequence = new List<AbstractIntervalAction>()
                    {
                        new FuncIntervalAction(()=>StartAnimationOnIcon(wild)),        
                        new DelayAction(DelayBeforeFly),
                        new FuncIntervalAction(()=>
                        {
                            chest.FlyingObjectActivator.StartFlying(
                                0,
                                wild.Reel,
                                wild.Line,
                                onStop: null, 
                                onFinish: ()=>waitAction.Skip = true);
                        }),
                        waitAction
                    };
                    
                    var substituteActionSequence = new List<AbstractIntervalAction>()
                    {
                        new DelayAction(DelayBeforeSubstitute),
                        new FuncIntervalAction(()=>Substitute(wild.Reel, wild.Line, _iconReplaceRule.GetReplacedWildIcon(wild.DrawableIndex))),
                    };

                    flyinWildActions.Add(new SequenceInterval(flyingActionSequence));
                    substituteActions.Add(new SequenceInterval(substituteActionSequence));
                    hasWild = true;
                }

                // A chest with no wilds gets an empty action in place of its update animation. It
                // still reparses, plays its win animation and sets its step.
                var chestAnimation = wilds.Count > 0 ? chest.GetUpdateAnimation() : new EmptyIntervalAction();
                // Each chest follows this order: all of its flights in parallel, then its
                // substitutions in parallel with its update animation, then a reparse from
                // CurrentResponse, then its win animation built from a factory, then its step.
                tasks.Add(new SequenceInterval(
                    new ParallelInterval(flyinWildActions),
                    new ParallelInterval(
                        new ParallelInterval(substituteActions),
                        chestAnimation),
                    new FuncIntervalAction(()=> chest.ParseProgressiveStates(CurrentResponse)),
                    new OnceFactoredLazyAction(()=>chest.GetWinAnimation()),
                    new FuncIntervalAction(()=> chest.SetChestStep())
                    ));
            }

            if (hasWild)
            {
                tasks.Add(_wildSound.GetPlaySoundAnimation());
            }

            return new ParallelInterval(tasks);
        }

        /// <summary>
        /// Because Run is async void, callers cannot await it. Completion is signalled through the
        /// awaiter's Release, which is paired with the AddRef taken before the animation starts.
        /// </summary>
        public async void Run(Awaiter<bool> awaiter)
        {
            var animation = GetAnimationActions();
            awaiter.AddRef();
            await MachineEnvironment.Game.FramePulse.StartActionAsync(animation);
            // Substituted entities are removed only after the whole parallel animation ends, and
            // before the awaiter is released.
            RemoveSubstitutedIcons();
            awaiter.Release();
        }
    }
}
