/*
 * Wraps five stop-spin transitions so their animation is built lazily. Before the original
 * animation, the wrapper disables controls, waits for the previous coffin to hide, and shows a
 * coffin over the first reel whose view icons all equal the configured wild reel icon. When Run is
 * invoked, every icon in the random-wild range is replaced with a wild icon under a coin effect,
 * while the coffin plays "anim". The reel index then moves into _oldCoffinReelIndex. The next
 * Accelerate starts the hide animation, and the shared _coffinHideWaitAction holds the next stop
 * sequence until that hide finishes. Leaving MakeRequest removes substitute entities and makes all
 * reel entities visible again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.ReelEngineExtentions;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Components;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Index = Evtero.Entities.Index;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.RandomWild
{
    internal class Slot163CoffinComponent : ListenerSlotComponent, IListener<PopupIsClosed>, IListener<Accelerate>, IRunnerComponent
    {
        /// <summary>
        /// Sentinel for "no coffin", used by both _coffinReelIndex and _oldCoffinReelIndex.
        /// </summary>
        private const int WrongCoffinReelIndex = -1;
        /// <summary>
        /// Pool of coin objects kept across spins; it grows only when a spin has more wild icons
        /// than objects already loaded, and nothing removes entries.
        /// </summary>
        private readonly List<GameComponent> _wildObjects = new List<GameComponent>();
        private readonly IIconReplaceRule _iconReplaceRule;
        private readonly Slot163Config _config;
        /// <summary>
        /// Shared by the stop sequence and the hide animation: with Skip true the sequence passes
        /// straight through. StartCoffinHideAnimation sets it false, and the hide's onFinish sets
        /// it back to true.
        /// </summary>
        private readonly WaitAction _coffinHideWaitAction = new WaitAction();
        /// <summary>
        /// Both actions fire their message when the interval ends: PopupIsOpened to block controls,
        /// Decelerate to restore them.
        /// </summary>
        private readonly AbstractIntervalAction _disableControllsAction;
        private readonly AbstractIntervalAction _enableControllsAction;
        /// <summary>
        /// Set while the stop animation is built and consumed by Run; it is not the sentinel only
        /// between those two points.
        /// </summary>
        private int _coffinReelIndex = WrongCoffinReelIndex;
        /// <summary>
        /// Carries this spin's coffin reel to the next spin, so Accelerate can hide it and the next
        /// stop sequence can wait for that hide.
        /// </summary>
        private int _oldCoffinReelIndex = WrongCoffinReelIndex;
        private Slot125ActionActivatorProvider _actionActivatorProvider;
        private ReelEngine _reelEngine;
        private GameComponent _wildHolder;
        private Vector2D _symbolSize;
        private Index _drawableIndex;
        private GameComponent _coffin;
        private ISoundPlayerWrapper _substituteSound;

        public Slot163CoffinComponent(IIconReplaceRule iconReplaceRule, Slot163Config config)
        {
            _iconReplaceRule = iconReplaceRule;
            _config = config;
            // Starts skipped so the first stop sequence, built before any hide has run, does not
            // block.
            _coffinHideWaitAction.Skip = true;
            _disableControllsAction = new FuncIntervalAction(() => MachineEnvironment.EventAggregator.SendMessage(new PopupIsOpened()), doActionOnEnd: true);
            _enableControllsAction = new FuncIntervalAction(() => MachineEnvironment.EventAggregator.SendMessage(new Decelerate()), doActionOnEnd: true);
        }

        public override void Unload(LoadContext context)
        {
            // Null-conditional because Unload can come before Initialize has created the provider.
            _actionActivatorProvider?.Stop();
            base.Unload(context);
        }

        public override void Initialize()
        {
            base.Initialize();

            // Assumes a multi-engine environment; only engine 0 is used for reels, symbol size and
            // entities.
            var multiEnv = (MultiEngineMachineEnvironment)MachineEnvironment;
            _reelEngine = multiEnv.MultiReelEngines.ReelEngines[0];
            _wildHolder = MachineEnvironment.SlotScene.FindById("coins_random_wild_icon_holder");
            _actionActivatorProvider = new Slot125ActionActivatorProvider(Game.FramePulse);
            _symbolSize = multiEnv.MultiReelEngines.ReelEngines[0].ReelConfig.SymbolSize;
            _drawableIndex = _reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            _coffin = MachineEnvironment.SlotScene.FindById("coffin");
            _substituteSound = MachineEnvironment.SoundsScene.FindById("change_icon_effect").GetSoundWrapper();
            // Each wrapped transition keeps its original action, which plays last inside the
            // coffin sequence.
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBonus);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopScatter);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            // Leaving MakeRequest undoes the previous spin's substitutes and hidden entities
            // before the new spin shows.
            GameStateMachine.MakeRequest.Exited += ShowAllEntities;
            MachineEnvironment.GameScene.ActiveChanged += OnActiveChanged;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.Exited -= ShowAllEntities;
            }
            MachineEnvironment.GameScene.ActiveChanged -= OnActiveChanged;
            base.Unsubscribe();
        }

        private void OnActiveChanged(GameComponent pulser)
        {
            // Pauses the running coffin and coin actions while the game scene is inactive, and
            // resumes them when it becomes active.
            _actionActivatorProvider?.Pause(!pulser.Active);
        }

        public void Handle(PopupIsClosed message)
        {
            //If we have wild coffin, we are not spinning. 
            //If we have wild coffin ToBusy -> ToIdle
            if (_coffinReelIndex != WrongCoffinReelIndex)
            {
                // _coffinReelIndex holds a reel only between building the stop sequence and Run,
                // so the footer is forced busy only while a coffin spin is still resolving.
                MachineEnvironment.Footer.ToBusySpin();
            }
        }

        public void Handle(Accelerate message)
        {
            // Every Accelerate tries the hide; with no previous coffin, it only keeps the wait
            // action skipped.
            StartCoffinHideAnimation();
        }

        private void ShowAllEntities()
        {
            //Remove substitute icons for all reels
            _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker);
            //Show all hide entities hidden by random wild coffin
            var allEntities = _reelEngine.EntitiesEngine.GetAllEntities().Array;
            // Makes every entity visible, not only the ones the coffin covered.
            foreach (var entity in allEntities)
                _reelEngine.SetVisible(entity, true);
        }

        private void LoadWildObject()
        {
            // Each loaded object is parented to the holder, so positions set later are relative to
            // it.
            GameComponent wildObj = MachineEnvironment.ResourceFactory.Load("slot/wildCoins.object", MachineEnvironment.SlotParams.SceneVersion);
            _wildHolder.AddChild(wildObj);
            _wildObjects.Add(wildObj);
        }

        private AbstractIntervalAction GetSubstituteAction(IconIndex icon)
        {
            // The stopped draw id is read when the action is created, not when it runs; the
            // substitution itself happens at the end of the interval.
            int drawId = _reelEngine.GetStopedIconIndex(icon.Reel, icon.Line);
            var substituteAction = new FuncIntervalAction(() =>
            {
                // The wild id comes from the replace rule; the Slot163 rule returns the same
                // configured id for any input.
                int wildIcon = _iconReplaceRule.GetReplacedWildIcon(drawId);
                _reelEngine.SubstituteEntity(icon.Reel, icon.Line, drawId, wildIcon);
                // Writing the wild id into the stopped entity keeps it showing as wild after the
                // substitute entities are removed three steps later.
                _reelEngine.GetStopedEntity(icon.Reel, icon.Line).Set(_drawableIndex, wildIcon);
                _substituteSound.Play();
            }, doActionOnEnd: true);
            // Substitute, wait SubstituteRemoveDelay, then remove every substitute-marked entity
            // on the reels, not only this icon's.
            var substituteSequence = new SequenceInterval(
                substituteAction,
                new DelayAction(_config.RandomWild.SubstituteRemoveDelay),
                new FuncIntervalAction(() => _reelEngine.EntitiesEngine.RemoveEntitiesByFilter(SubstituteSystem.SubstituteMarker), doActionOnEnd: true));
            return substituteSequence;
        }

        private AbstractIntervalAction CreateAnimationActions(List<IconIndex> icons)
        {
            // With no icons, a no-op action is returned and no coin object is loaded.
            if (icons.Count == 0)
            {
                return new EmptyIntervalAction();
            }

            var parallels = new List<AbstractIntervalAction>();
            // Tops the pool up to one object per icon; for example, 4 icons with 2 pooled objects
            // loads 2 more.
            while (icons.Count > _wildObjects.Count)
            {
                LoadWildObject();
            }
            for (int i = 0; i < icons.Count; i++)
            {
                IconIndex icon = icons[i];
                GameComponent wildComponent = _wildObjects.ElementAt(i);

                // It is hack for "displaying" animation.
                AbstractIntervalAction baseAnimation = wildComponent.GetAnimation("bang0");
                AbstractIntervalAction emptyAnimation = wildComponent.GetAnimation("empty");
                // Substitution starts a third of the way into "bang0"; for example, a 900 ms
                // "bang0" substitutes after 300 ms.
                var substituteAfter = new SequenceInterval(new DelayAction(baseAnimation.DurationInMilliseconds / 3), GetSubstituteAction(icon));
                var forParallel = new ParallelInterval(baseAnimation, substituteAfter);

                wildComponent.GetTransformModel().Position = new Vector2D(icon.Reel * _symbolSize.X, icon.Line * _symbolSize.Y);
                // "empty" plays only after both "bang0" and the substitution finish, which leaves
                // the object idle for the next spin.
                parallels.Add(new SequenceInterval(forParallel, emptyAnimation));
            }
            // A single DelayBeforeReplaceIcons comes before all icons animate together.
            return new SequenceInterval(new DelayAction(_config.RandomWild.DelayBeforeReplaceIcons), new ParallelInterval(parallels));
        }

        private List<IconIndex> GetWildIcons(SpinResponse response)
        {
            var icons = new List<IconIndex>();
            List<List<int>> viewReels = response.ViewReels;
            for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
            {
                for (int lineIndex = 0; lineIndex < viewReels[reelIndex].Count; lineIndex++)
                {
                    int icon = viewReels[reelIndex][lineIndex];
                    // Icons are collected reel by reel, top line first, so pool object i always
                    // goes to the i-th match in that order.
                    if (_iconReplaceRule.IsRandomWildIcon(icon))
                    {
                        icons.Add(new IconIndex(reelIndex, lineIndex, icon, true));
                    }
                }
            }
            return icons;
        }

        private int GetWildReelIndex(SpinResponse current)
        {
            List<List<int>> viewReels = current.ViewReels;
            for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
            {
                // A reel matches only when none of its lines differ from WildReelIconId; a reel
                // with zero lines also matches, because the flag stays false.
                bool hasOtherIcon = false;
                for (int lineIndex = 0; lineIndex < viewReels[reelIndex].Count; lineIndex++)
                {
                    int icon = viewReels[reelIndex][lineIndex];
                    if (icon != _config.RandomWild.WildReelIconId)
                    {
                        hasOtherIcon = true;
                    }
                }
                if (!hasOtherIcon)
                {
                    // The first matching reel wins, so at most one coffin appears per spin even if
                    // several reels qualify.
                    return reelIndex;
                }
            }
            return WrongCoffinReelIndex;
        }

        private void SetCoffinPosition(int reel)
        {
            Vector2D position = _coffin.GetTransformModel().Position;
            // Only X follows the reel; Y stays where the scene placed the coffin.
            position.X = _symbolSize.X * reel;
            _coffin.GetTransformModel().Position = position;
        }

        private AbstractIntervalAction GetCoffinShowAnimation(int reel)
        {
            return new SequenceInterval(
                new FuncIntervalAction(() => SetCoffinPosition(reel), doActionOnEnd: true),
                _coffin.GetAnimation("show")
                );
        }

        private AbstractIntervalAction GetCoffinHideAnimation(int reel)
        {
            return new SequenceInterval(
                new DelayAction(reel * _config.RandomWild.CoffinHideDelayPerReel),
                _coffin.GetAnimation("hide"));
        }

        private void StartCoffinHideAnimation()
        {
            if (_oldCoffinReelIndex == WrongCoffinReelIndex)
            {
                // With no previous coffin, the wait stays skipped so the stop sequence does not
                // block on a hide that never starts.
                _coffinHideWaitAction.Skip = true;
                return;
            }
            _coffinHideWaitAction.Skip = false;
            // Not awaited here; the stop sequence blocks on _coffinHideWaitAction until onFinish
            // re-skips it.
            _actionActivatorProvider.StartAction(GetCoffinHideAnimation(_oldCoffinReelIndex), onFinish: () => _coffinHideWaitAction.Skip = true);
        }

        /// <summary>
        /// Create animation sequance. The same as in StartNextSpinActionsSequenceFactory, but plays the coffin animation too.
        /// </summary>
        private AbstractIntervalAction CreateCoffinShowActions(SpinResponse current, SpinResponse previous, AbstractIntervalAction baseAnimation)
        {
            var animationSequence = new List<AbstractIntervalAction>();
            // Stored for Run, which does nothing when this is the sentinel.
            _coffinReelIndex = GetWildReelIndex(current);
            if ((_oldCoffinReelIndex != WrongCoffinReelIndex) || (_coffinReelIndex != WrongCoffinReelIndex))
            {
                //We will replace the icon, it will look bad when user accelerates.
                animationSequence.Add(_disableControllsAction);
            }
            if (_oldCoffinReelIndex != WrongCoffinReelIndex)
            {
                //We have a coffin, hide it and wait for animation end.
                animationSequence.Add(_coffinHideWaitAction);
            }
            if (_coffinReelIndex != WrongCoffinReelIndex)
            {
                //We have wild coffin, show it and wait for animation end.
                var coffinShowWaitAction = new WaitAction();
                animationSequence.Add(new FuncIntervalAction(() => 
                _actionActivatorProvider.StartAction(GetCoffinShowAnimation(_coffinReelIndex), onFinish: () => coffinShowWaitAction.Skip = true), doActionOnEnd: true));
                animationSequence.Add(coffinShowWaitAction);
            }
            // The list is non-empty only when the disable action was added, so enable is always
            // paired with disable.
            if (animationSequence.Count > 0)
            {
                //We will replace the icon, it will look bad when user accelerates.
                animationSequence.Add(_enableControllsAction);
            }
            animationSequence.Add(baseAnimation);
            //Reset it to -1 for the next spin
            _oldCoffinReelIndex = WrongCoffinReelIndex;
            return new SequenceInterval(animationSequence);
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            // Keeps the transition's original action so each lazy build can append it after the
            // coffin steps.
            var baseAnimation = transition.Action;
            // The lambda runs each time the transition animates, so it reads the responses current
            // at that moment.
            transition.SetLazyAnimation(() => CreateCoffinShowActions(GameStateMachine.Stop.CurrentResponse, GameStateMachine.Stop.PreviousResponse, baseAnimation));
        }

        public void Run(Awaiter<bool> awaiter)
        {
            // No coffin this spin: no replacement runs, and _oldCoffinReelIndex stays at the
            // sentinel left by CreateCoffinShowActions.
            if (_coffinReelIndex == WrongCoffinReelIndex)
            {
                return;
            }
            SpinResponse spinResponse = GameStateMachine.Stop.CurrentResponse;
            List<IconIndex> icons = GetWildIcons(spinResponse);
            if (icons.Count > 0)
            {
                AbstractIntervalAction replaceAction = CreateAnimationActions(icons);
                AbstractIntervalAction coffinAction = _coffin.GetAnimation("anim");

                // The reference is taken before starting, so the awaiter is held until both the
                // replacement and the coffin animation finish.
                awaiter.AddRef();
                var finalActions = new ParallelInterval(replaceAction, coffinAction);
                _actionActivatorProvider.StartAction(finalActions, onFinish: () => awaiter.Release());
            }
            // Moves this spin's coffin into the old slot for the next Accelerate and stop
            // sequence, then clears the current slot so PopupIsClosed stops forcing the footer
            // busy.
            _oldCoffinReelIndex = _coffinReelIndex;
            _coffinReelIndex = WrongCoffinReelIndex;
        }
    }
}
