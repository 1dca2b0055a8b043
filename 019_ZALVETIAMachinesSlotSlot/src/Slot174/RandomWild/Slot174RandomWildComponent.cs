/*
 * Adds a random-wild reveal in front of the stop animation of the regular spin, free-spin start,
 * bonus, free-spin and scatter transitions. When a winning response has icons that the replace
 * rule marks as random wilds, it locks the controls and plays the tipbox animation. During that
 * animation it shows one pooled coin object over each wild at a random delay, then plays the
 * voice-over. After that it writes the substitute icon into engine 0's sub view reels, unlocks the
 * controls and runs the original animation. The wild positions are kept in `_stickyIcons` until
 * the reels stop, when each stopped entity's drawable is swapped for the replaced wild icon.
 * `Initialize` must run before any of these transitions builds its animation.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot142.RandomWild;
using ZALVETIA.Machines.Slot.Components;
using ContentSystem;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using Evtero.Actions;
using Evtero.Ext;
using ZALVETIA.Machines.Slot.Slot.Slot174.Config;
using ZALVETIA.Machines.Slot.Actions;


using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Utils.Machines;
using Evtero.Fsm;


namespace ZALVETIA.Machines.Slot.Slot.Slot174.RandomWild
{
    internal class Slot174RandomWildComponent : ListenerSlotComponent, IListener<Accelerate>
    {
        private readonly IIconReplaceRule _iconReplaceRule;
        private readonly Slot174Config _config;
        private readonly AbstractIntervalAction _disableControllsAction;
        private readonly AbstractIntervalAction _enableControllsAction;
        private Slot125ActionActivatorProvider _actionActivatorProvider;
        private ReelEngine _reelEngine;
        private MultiEngineResponseHolder _responseHolder;
        private readonly Random _random = new Random();
        private AbstractNode _wildHolder;
        private AbstractNode _tipBox;
        private Vector2D _symbolSize;
        /// <summary>
        /// Filled when a stop animation is built, read by `SetWinTapes` and `OnSlotStopped`, and
        /// cleared once the swap is done; it is null until the first winning response with wilds.
        /// </summary>
        private List<IconIndex> _stickyIcons;
        /// <summary>
        /// Pool of coin objects that only grows; entry i is reused for wild icon i on every reveal.
        /// </summary>
        private readonly List<AbstractNode> _wildObjects = new List<AbstractNode>();
        private SoundPlayerNode _voiceOver;
        private SoundPlayerNode _stickSound;

        public Slot174RandomWildComponent(IIconReplaceRule iconReplaceRule, Slot174Config config)
        {
            _iconReplaceRule = iconReplaceRule;
            _config = config;
            // Sends `PopupIsOpened` when run, so the controls are locked while the reveal plays;
            // `_enableControllsAction` sends `Decelerate` after it.
            _disableControllsAction = new FuncIntervalAction(() =>
            {
                MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
            }, true);

            _enableControllsAction = new FuncIntervalAction(() =>
            {
                MachineEnvironment.EventAggregator.SendMessage<Decelerate>();
            }, true);
        }

        public override void Initialize()
        {
            base.Initialize();
            // The cast throws unless the environment is multi-engine, and only the first reel
            // engine is used for stops, symbol size and view reels.
            var multiEngineEnvironment = (MultiEngineMachineEnvironment)MachineEnvironment;
            _reelEngine = multiEngineEnvironment.MultiReelEngines.ReelEngines[0];
            _reelEngine.SlotsStoped += OnSlotStopped;
            _responseHolder = multiEngineEnvironment.MultiResponseHolder;
            _wildHolder = MachineEnvironment.SlotScene.FindById<AbstractNode>("coins_random_wild_icon_holder");
            _actionActivatorProvider = new Slot125ActionActivatorProvider(((GameEnvironment)MachineEnvironment).Game.FramePulse);
            _symbolSize = multiEngineEnvironment.MultiReelEngines.ReelEngines[0].ReelConfig.SymbolSize;
            _tipBox = MachineEnvironment.SlotScene.FindById<AbstractNode>("tipbox");
            _voiceOver = MachineEnvironment.SoundsScene.FindById<ControlNode>("random_wild_voice_over").GetSound();
            _stickSound = MachineEnvironment.SoundsScene.FindById<ControlNode>("wild_stick").GetSound();

            // Each of these five transitions has its existing stop action wrapped, so the reveal
            // can come before any of them.
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopRegularSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBeginFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopBonus);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopFreeSpin);
            AddAnimationOnTransition(GameStateMachine.MakeRequestToStopScatter);
        }

        public override void Deinitialize()
        {
            _actionActivatorProvider?.Stop();
            base.Deinitialize();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.GameScene.ActiveChanged += OnActiveChanged;
        }

        public override void Unsubscribe()
        {
            // Null check covers `Unsubscribe` running when `Initialize` never attached the
            // handler.
            if (_reelEngine != null)
            {
                _reelEngine.SlotsStoped -= OnSlotStopped;
            }
            MachineEnvironment.GameScene.ActiveChanged -= OnActiveChanged;
            base.Unsubscribe();
        }

        private void OnActiveChanged(GameComponent pulser)
        {
            // Frame-pulse actions are paused while the game scene is inactive and resume when it
            // becomes active again.
            _actionActivatorProvider?.Pause(!pulser.Active);
        }

        public void Handle(Accelerate message)
        {
            // Hides every pooled coin object, so none stays on screen once reels accelerate.
            _wildObjects.ForEach(x => x.Hidden = true);
        }

        private void LoadWildObject()
        {
            var wildObject = MachineEnvironment.ResourceFactory.Load<AbstractNode>(@"slot/wildCoins.object");
            wildObject.Hidden = true;
            _wildHolder.AddChild(wildObject);
            _wildObjects.Add(wildObject);
        }

        private AbstractIntervalAction CreateAnimationActions(SpinResponse current, SpinResponse previous, AbstractIntervalAction baseAnimation)
        {
            // Responses with no win, or no response at all, get no reveal, even if they contain
            // random-wild icons.
            if (current == null || current.WinAmount == 0)
            {
                return baseAnimation;
            }
            _stickyIcons = GetWildIcons(current);
            if (_stickyIcons.Count == 0)
            {
                return baseAnimation;
            }

            // Grows the pool so each wild has its own object; for example, 3 wilds and 1 pooled
            // object load 2 more.
            while (_stickyIcons.Count > _wildObjects.Count)
            {
                LoadWildObject();
            }

            var sequenceActions = new List<AbstractIntervalAction>();
            var parallelActions = new List<AbstractIntervalAction>();

            sequenceActions.Add(_disableControllsAction);

            var tipboxAnimation = _tipBox.GetAnimation("anim");
            // Coins must appear within the tipbox time left after the initial delay: a 2000 ms
            // animation with a 500 ms delay gives 1500, so `Random.Next` picks 0–1499 ms. The
            // animation must be at least as long as the delay, because `Random.Next` throws on a
            // negative bound.
            var objectsMaximumDelay = (int)tipboxAnimation.DurationInMilliseconds - _config.RandomWild.DelayBeforeReplaceIcons;

            var delayAction = new DelayAction(_config.RandomWild.DelayBeforeReplaceIcons);

            for (int i = 0; i < _stickyIcons.Count; i++)
            {
                var iconIndex = _stickyIcons[i];
                var wildObject = _wildObjects[i];

                // The closure captures this iteration's `iconIndex` and `wildObject`, so each
                // action places its own coin.
                var appearAction = new FuncIntervalAction(() =>
                {
                    wildObject.Hidden = false;
                    wildObject.PostStateMachineEvent("default");
                    wildObject.PostStateMachineEvent("show");
                    wildObject.TransformModel.Position = GetPositionInReel(iconIndex.Reel, iconIndex.Line);
                    Utils.PlaySound(_stickSound);
                }, true);

                var delayTime = _random.Next(objectsMaximumDelay);

                var sequenceInterval = new SequenceInterval(new DelayAction(delayTime), appearAction);


                parallelActions.Add(sequenceInterval);
            }

            // The tipbox runs alongside the fixed delay, all coin appearances in parallel, and
            // then the voice-over; the next step waits for both branches.
            sequenceActions.Add(new ParallelInterval(tipboxAnimation,
                  new SequenceInterval(delayAction, new ParallelInterval(parallelActions), Utils.GetPlaySoundAnimation(_voiceOver))));

            // View reels are rewritten only after the reveal, and before the controls unlock and
            // the original animation runs.
            sequenceActions.Add(new FuncIntervalAction(SetWinTapes, true));
            sequenceActions.Add(_enableControllsAction);
            sequenceActions.Add(baseAnimation);

            return new SequenceInterval(sequenceActions);
        }

        private void SetWinTapes()
        {
            // Only engine 0's sub view reels change, indexed by reel and then line, at each sticky
            // position.
            var viewReels = _responseHolder.SubViewReels[0];
            foreach (var stickyIcon in _stickyIcons)
            {
                viewReels[stickyIcon.Reel][stickyIcon.Line] = _config.RandomWild.RandomWildSubstituteIconId;
            }
        }

        private Vector2D GetPositionInReel(int reelIndex, int lineIndex)
        {
            return new Vector2D(_symbolSize.X * reelIndex, _symbolSize.Y * lineIndex);
        }

        private List<IconIndex> GetWildIcons(SpinResponse response)
        {
            var iconList = new List<IconIndex>();
            var reels = response.ViewReels;
            // The outer index is the reel and the inner one the line, which matches the order
            // `IconIndex` and `SetWinTapes` expect.
            for (int i = 0; i < reels.Count; i++)
            {
                for (int j = 0; j < reels[i].Count; j++)
                {
                    var icon = reels[i][j];
                    if (_iconReplaceRule.IsRandomWildIcon(icon))
                    {
                        iconList.Add(new IconIndex(i, j, icon, true));
                    }
                }
            }
            return iconList;
        }

        private void AddAnimationOnTransition(ResponseTransition<SpinResponse> transition)
        {
            // The original action is captured before it is replaced, so the wrapped animation
            // still ends with it. Being lazy, the current and previous responses are read only
            // when the animation is built.
            var baseAnimation = transition.Action;
            transition.SetLazyAnimation(
                () => CreateAnimationActions(GameStateMachine.Stop.CurrentResponse, GameStateMachine.Stop.PreviousResponse, baseAnimation));
        }

        private void OnSlotStopped()
        {
            // Nothing is swapped when no reveal was built or it found no wilds.
            if (_stickyIcons == null || _stickyIcons.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _stickyIcons.Count; i++)
            {
                var entity = _reelEngine.GetStopedEntity(_stickyIcons[i].Reel, _stickyIcons[i].Line);
                // A position with no stopped entity is skipped, and the rest are still swapped.
                if (entity != null)
                {
                    entity.AddComponent(ComponentNames.DrawableIndex, _iconReplaceRule.GetReplacedWildIcon(_stickyIcons[i].DrawableIndex));
                }
            }
            // Clearing stops a later stop from applying the same swap again.
            _stickyIcons.Clear();
        }
    }
}
