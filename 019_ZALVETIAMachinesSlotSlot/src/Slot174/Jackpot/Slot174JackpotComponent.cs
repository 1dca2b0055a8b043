/*
 * Drives the free-spins jackpot panel of this machine on top of the shared jackpot component: it
 * reads the server's jackpot-boost feature and wild progressive state, shows boost steps,
 * level-ups and counters, and flies free-spin and wild icons from the reels into their counters.
 * Outside free spins it loops a random "boost" teaser on the idle panel and resets it when a
 * scatter spin is requested. Initialize must run before any game event, since every handler uses
 * the scene nodes, sounds, activators and reel engine it caches. During free spins, Run re-parses
 * the response, trims the wild flights to the remaining progress, and builds one animation
 * sequence whose end, together with each wild landing, releases the shared awaiter.
 * _currentBoostLevel selects the multiplier group used for every displayed jackpot value and is
 * shown one-based in the level text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot125;
using ZALVETIA.Machines.Slot.Slot.Slot125.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot174.Config;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using Evtero;
using Newtonsoft.Json.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Renderers;
using Evtero.Utils;
using Evtero.Scene.V3;
using ReelsEngine;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.ShiftedCounter;
using Slots.Common.Utils;
using Slots.Common.Utils.Machines;

namespace ZALVETIA.Machines.Slot.Slot.Slot174.Jackpot
{
    internal class Slot174JackpotComponent : Slot125JackpotComponent,
        IListener<UpdateCount>,
        IListener<Accelerate>
    {
        /// <summary>
        /// One entry per jackpot index, built from the "show_{i}"/"anim_{i}" states of the level-up
        /// objects; indexed by _currentJackpotLevel.
        /// </summary>
        private readonly List<JackpotAnimations> _jackpotLevelUpAnimations = new List<JackpotAnimations>();
        /// <summary>
        /// Boost animation variants found by probing "show_{i}"/"anim_{i}" until a state is
        /// missing; picked by _currentBoostAnimState modulo the count.
        /// </summary>
        private readonly List<JackpotAnimations> _jackpotBoostAnimations = new List<JackpotAnimations>();
        private readonly List<JackpotAnimations> _jackpotRandomBoostAnimations = new List<JackpotAnimations>();
        private readonly Random _random = new Random();
        private readonly string[] _jackpotBoostObjects = { "jackpot_neon_bg", "jackpot_neon_anim" };
        private readonly string[] _jackpotRandomBoostObjects = { "jackpot_neon_bg", "jackpot_neon_regular" };
        private readonly string[] _jackpotLevelUpObjects = { "jackpot_bg", "jackpot_coins", "jackpot_coins_video", "jackpot_txt" };

        /// <summary>
        /// Shared reset and show actions are built once in Initialize and reused by HideJackpots,
        /// ShowJackpots and the level-up and random-boost sequences.
        /// </summary>
        private AbstractIntervalAction _levelUpResetAnimation;
        private AbstractIntervalAction _boostResetAnimation;
        private AbstractIntervalAction _fontResetAnimation;
        private AbstractIntervalAction _boostShowAnimation;
        private AbstractIntervalAction _randomBoostResetAnimation;
        private SoundPlayerNode _levelUpSound;
        private SoundPlayerNode _boostSound;
        private SoundPlayerNode _randomBoostSound;
        private SoundPlayerNode _wildIconFlySound;
        private SoundPlayerNode _fsIconFlySound;
        private SoundPlayerNode _wildIconHitSound;
        private SoundPlayerNode _fsIconHitSound;
        /// <summary>
        /// Sound per boost icon id from the config, played when that icon's win animation starts.
        /// </summary>
        private Dictionary<int, SoundPlayerNode> _jackpotBoostIconsSounds;

        private readonly Slot174Config _config;
        /// <summary>
        /// Wild counts at which a jackpot level-up animation plays, taken from the JACKPOT_BOOST
        /// checkpoints of the wild progressive.
        /// </summary>
        private List<int> _jackpotCheckpoints;
        private int _currentJackpotLevel;
        private int _currentBoostLevel;
        /// <summary>
        /// How many boost steps the current response adds over the local level; each step plays one
        /// popup and boost animation.
        /// </summary>
        private int _jackpotBoostIncreaseValue;
        /// <summary>
        /// Counts boost animations played so they cycle through the variants; reset when free spins
        /// start.
        /// </summary>
        private int _currentBoostAnimState;
        private int _fsCount;
        private int _wildCount;
        /// <summary>
        /// Upper bound for _wildCount; wild flights beyond it are dropped and the counter is
        /// clamped to it.
        /// </summary>
        private int _wildMaxCount;
        /// <summary>
        /// True while a random boost is shown on the idle panel, so ResetRandomBoost knows a reset
        /// animation is needed.
        /// </summary>
        private bool _isRandomBoostActive;
        private List<JackpotBoostGroup> _jackpotBoostGroups;
        private Slot125ActionActivatorProvider _actionActivatorProvider;
        private Slot174FlyingObjectActivator _fsFlyActivator;
        private Slot174FlyingObjectActivator _wildFlyActivator;
        private ActionActivator _randomBoostActionActivator;
        private AbstractNode _fsCounter;
        private AbstractNode _wildCounter;
        private AbstractNode _jackpotBoostPopup;
        private AbstractNode _jackpotLevel;
        private AbstractNode _finalAnimation;
        private BitmapTextNode _fsCounterText;
        private BitmapTextNode _wildCounterText;
        private BitmapTextNode _jackpotLevelText;
        private ReelEngine _reelEngine;
        private IconsNode _stickyIconsScene;

        public Slot174JackpotComponent(int[] jackpotProgressiveIds, Slot174Config slotConfig) : base(
            jackpotProgressiveIds, slotConfig)
        {
            _config = slotConfig;
        }

        /// <summary>
        /// The helpers below read _jackpotItems and _jackpotHolder, so base.Initialize runs first;
        /// InitJackpotsAndWildsCounters must precede InitRandomBoostAnimations because the
        /// random-boost reset uses _jackpotLevel.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            var holder = MachineEnvironment.SlotScene.FindById<AbstractNode>(JackpotsHolderName);

            InitJackpotIncreaseAnimations(holder);
            InitBoostAnimations(holder);
            InitJackpotsAndWildsCounters();
            InitRandomBoostAnimations(holder);
            HideFooterFreeSpinsIndicator();
            InitStickyObjects();
            InitCheckpoints();
            InitFlyObjects();

            _actionActivatorProvider = new Slot125ActionActivatorProvider(MachineEnvironment.Game.FramePulse);
            _randomBoostActionActivator = new ActionActivator(MachineEnvironment.Game.FramePulse);
            _jackpotBoostPopup = MachineEnvironment.SlotScene.FindById<AbstractNode>("jackpot_boost_appear");

            // Read once from the start-game response; stays 0 when the wild progressive is not
            // present.
            _wildMaxCount = GetWildProgressSize(MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse);

            _levelUpSound = MachineEnvironment.SoundsScene.FindById<ControlNode>("jp_level_up").GetSound();
            _boostSound = MachineEnvironment.SoundsScene.FindById<ControlNode>("jp_boost_sound").GetSound();
            _randomBoostSound = MachineEnvironment.SoundsScene.FindById<ControlNode>("jp_boost_sound_regular").GetSound();
            _wildIconFlySound =
                MachineEnvironment.SoundsScene.FindById<ControlNode>("coins_fly_sound_1").GetSound();
            _fsIconFlySound = 
                MachineEnvironment.SoundsScene.FindById<ControlNode>("retriggers_fly_sound").GetSound();
            _wildIconHitSound =
                MachineEnvironment.SoundsScene.FindById<ControlNode>("coins_hit_sound").GetSound();
            _fsIconHitSound =
                MachineEnvironment.SoundsScene.FindById<ControlNode>("retriggers_hit_sound").GetSound();
            // One sound node per configured boost icon id, looked up as "icon_{id}_sound".
            _jackpotBoostIconsSounds = _config.Jackpot.JackpotBoostIconsId.ToDictionary(
                id => id,
                id => MachineEnvironment.SoundsScene.FindById<ControlNode>($"icon_{id}_sound").GetSound());

            // Only the first reel engine places sticky frames and icon positions, while the fly
            // activators receive all engines.
            var machineEnvironment = (MultiEngineMachineEnvironment) MachineEnvironment;
            _reelEngine = machineEnvironment.MultiReelEngines.ReelEngines[0];
            _reelEngine.ReelStoped += OnReelStopped;
        }

        public override void Deinitialize()
        {
            // Stops every activator before the base teardown so no queued callback runs against
            // released scene nodes.
            _fsFlyActivator?.Stop();
            _wildFlyActivator?.Stop();
            _actionActivatorProvider?.Stop();
            _randomBoostActionActivator?.Stop();
            base.Deinitialize();
        }

        /// <summary>
        /// Detaches the reel-stop handler only when Initialize got as far as caching the reel
        /// engine.
        /// </summary>
        public override void Unsubscribe()
        {
            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= OnReelStopped;
            }

            base.Unsubscribe();
        }

        private Vector2D PositionInReels(IconIndex icon)
        {
            return new Evtero.Vector2D(
                _reelEngine.ReelConfig.SymbolSize.X * icon.Reel,
                _reelEngine.ReelConfig.SymbolSize.Y * icon.Line);
        }

        /// <summary>
        /// Builds counting cells with two text ranges of 50 clones each: one from the regular
        /// sample and one from the hidden "symbol_fs" sample, so Slot174LineCells can switch to the
        /// free-spins font.
        /// </summary>
        protected override LineCells GetCountingLine(CellPropsProvider cellPropsProvider, GameComponent jpHolder,
            GameComponent counterHolder, GameComponent sample)
        {
            var jpSample = jpHolder.FindById<BitmapTextNode>("symbol_fs");
            jpSample.Hidden = true;
            var jackpotRange = GetClonedTexts(sample, counterHolder, 50);
            var jackpotFsRange = GetClonedTexts(jpSample, counterHolder, 50);

            return new Slot174LineCells(counterHolder.GetSize(), sample.GetSize(),
                _jackpotConfig.JackpotShiftDuration, jackpotRange, jackpotFsRange, cellPropsProvider);
        }

        /// <summary>
        /// Two activators share the scene, game, resources and reel engines and differ only in the
        /// object file and the fly/target node ids used for free-spin and wild icons.
        /// </summary>
        private void InitFlyObjects()
        {
            var multiEngine = (MultiEngineMachineEnvironment) MachineEnvironment;
            _fsFlyActivator = new Slot174FlyingObjectActivator(
                MachineEnvironment.SlotScene,
                MachineEnvironment.Game,
                MachineEnvironment.ResourceFactory,
                multiEngine.MultiReelEngines.ReelEngines.Cast<ReelEngine>().ToList().AsReadOnly(),
                "slot/fly_fs.object",
                "fly_fs_icon",
                "fly_target_fs_icon");
            _wildFlyActivator = new Slot174FlyingObjectActivator(
                MachineEnvironment.SlotScene,
                MachineEnvironment.Game,
                MachineEnvironment.ResourceFactory,
                multiEngine.MultiReelEngines.ReelEngines.Cast<ReelEngine>().ToList().AsReadOnly(),
                "slot/fly_wild.object",
                "fly_wild_icon",
                "fly_target_wild_icon");
        }

        /// <summary>
        /// Writes each checkpoint value into both its normal and dimmed text node; the scene needs
        /// a "checkpoint_txt_{i}" pair for every checkpoint returned.
        /// </summary>
        private void InitCheckpoints()
        {
            _jackpotCheckpoints = GetJackpotCheckpoints(MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse);
            for (var i = 0; i < _jackpotCheckpoints.Count; i++)
            {
                var text = _jackpotHolder.FindById<BitmapTextNode>($"checkpoint_txt_{i}");
                var textDim = _jackpotHolder.FindById<BitmapTextNode>($"checkpoint_txt_{i}_dim").TextRenderer;
                text.TextRenderer.Text = textDim.Text = _jackpotCheckpoints[i].ToString();
            }
        }

        /// <summary>
        /// Sticky frames draw in their own icons node above the "sticky_holder_fs" contents with
        /// DrawOrder 2.
        /// </summary>
        private void InitStickyObjects()
        {
            var holder = MachineEnvironment.SlotScene.FindById<AbstractNode>("sticky_holder_fs");
            _stickyIconsScene = new IconsNode(MachineEnvironment.Game) {DrawOrder = 2};
            holder.AddChild(_stickyIconsScene);
        }

        private void InitJackpotsAndWildsCounters()
        {
            _fsCounter = MachineEnvironment.SlotScene.FindById<AbstractNode>("fs_counter");
            _wildCounter = MachineEnvironment.SlotScene.FindById<AbstractNode>("wild_counter");
            _fsCounterText = MachineEnvironment.SlotScene.FindById<BitmapTextNode>("fs_counter_txt");
            _wildCounterText = MachineEnvironment.SlotScene.FindById<BitmapTextNode>("wild_counter_txt");
            _jackpotLevel = MachineEnvironment.SlotScene.FindById<AbstractNode>("jackpot_level");
            _jackpotLevelText = _jackpotLevel.FindById<BitmapTextNode>("jackpot_level_txt");
            _finalAnimation = MachineEnvironment.SlotScene.FindById<AbstractNode>("dimmed_jp_panel");
        }

        /// <summary>
        /// Probes indices 0, 1, 2... and stops at the first index where any boost object lacks
        /// "show_{i}" or "anim_{i}".
        /// </summary>
        private void InitBoostAnimations(AbstractNode holder)
        {
            var i = 0;
            while (true)
            {
                var anim = CollectJackpotAnimations(holder, i, _jackpotBoostObjects);
                if (anim == null)
                {
                    break;
                }

                _jackpotBoostAnimations.Add(anim);
                i++;
            }

            _boostResetAnimation = GetAnimations(holder, "default", _jackpotBoostObjects);
            _boostShowAnimation = GetAnimations(holder, "show", _jackpotBoostObjects);
        }

        /// <summary>
        /// Same probing as the boost variants, but over the regular neon objects used on the idle
        /// panel.
        /// </summary>
        private void InitRandomBoostAnimations(AbstractNode holder)
        {
            var i = 0;
            while (true)
            {
                var anim = CollectJackpotAnimations(holder, i, _jackpotRandomBoostObjects);
                if (anim == null)
                {
                    break;
                }

                _jackpotRandomBoostAnimations.Add(anim);
                i++;
            }

            // The reset runs the neon "reset" then "default" states while restoring the panel and
            // level text; its callback drops the boost level to 0, refreshes values and text and
            // plays the regular boost sound.
            _randomBoostResetAnimation = new ParallelInterval(
                new SequenceInterval(
                    GetAnimations(holder, "reset", _jackpotRandomBoostObjects),
                    GetAnimations(holder, "default", _jackpotRandomBoostObjects)),
                _jackpotHolder.GetAnimation("regular_info"),
                _jackpotLevel.GetAnimation("show"),
                new FuncIntervalAction(() =>
                {
                    _currentBoostLevel = 0;
                    UpdateJackpotValues();
                    UpdateJackpotLevelText();
                    _randomBoostSound.PlaySound();
                }, true));
        }

        /// <summary>
        /// One entry per jackpot item, without probing; an index whose states are missing stores
        /// null.
        /// </summary>
        private void InitJackpotIncreaseAnimations(AbstractNode holder)
        {
            for (var i = 0; i < _jackpotItems.Length; i++)
            {
                var jp = CollectJackpotAnimations(holder, i, _jackpotLevelUpObjects);
                _jackpotLevelUpAnimations.Add(jp);
            }

            _levelUpResetAnimation = GetAnimations(holder, "default", _jackpotLevelUpObjects);
            _fontResetAnimation = new FuncIntervalAction(() =>
            {
                TurnOffFreeSpinFont();
            }, true);
        }

        /// <summary>
        /// The "show_{index}" states become Show and the "anim_{index}" states become Anim, despite
        /// the local variable names; null means either set is incomplete.
        /// </summary>
        private JackpotAnimations CollectJackpotAnimations(AbstractNode holder, int index, params string[] objects)
        {
            var showIndex = $"show_{index}";
            var animIndex = $"anim_{index}";

            var anim = GetAnimations(holder, showIndex, objects);
            var show = GetAnimations(holder, animIndex, objects);

            if (anim != null && show != null)
            {
                return new JackpotAnimations(anim, show);
            }

            return null;
        }

        /// <summary>
        /// All-or-nothing: returns null if any listed object lacks the state, otherwise plays that
        /// state on all of them in parallel.
        /// </summary>
        private AbstractIntervalAction GetAnimations(AbstractNode holder, string animName, params string[] objects)
        {
            var list = new List<AbstractIntervalAction>();
            foreach (var t in objects)
            {
                var jackpotObj = holder.FindById<AbstractNode>(t);
                if (jackpotObj.GetStateMachine().FindStateById(animName) == null)
                {
                    return null;
                }

                list.Add(jackpotObj.GetAnimation(animName));
            }

            return new ParallelInterval(list);
        }

        /// <summary>
        /// When the game resumes inside free spins, the counters are restored from the response; in
        /// the base game the random boost loop starts unless the spin is a scatter.
        /// </summary>
        protected override void OnGameStart(SpinResponse current, SpinResponse previous)
        {
            base.OnGameStart(current, previous);
            if (current.FreeSpins.Count > 0)
            {
                _fsCount = current.FreeSpins.Count;
                _wildCount = GetCurrentWildProgress(current);
            }
            else if(!current.IsScatter)
            {
                StartRandomBoost();
            }
            HideJackpots();
            UpdateJackpotLevelText();
        }

        /// <summary>
        /// Stops the idle random boost and parses progressive states with onStart set, so the local
        /// boost level is taken from the server and no boost steps are replayed.
        /// </summary>
        protected override void OnFreeSpinsStarted(int count)
        {
            base.OnFreeSpinsStarted(count);

            _currentBoostAnimState = 0;
            _randomBoostActionActivator.Stop();

            var lastResponse = GameStateMachine.Stop.CurrentResponse;
            UpdateFsCounter(_fsCount);
            UpdateWildCounter(_wildCount);
            ParseProgressiveStates(lastResponse, true);
            UpdateJackpotValues();
            ShowJackpots();
            UpdateJackpotLevelText();
        }

        /// <summary>
        /// Clears all free-spins state and sticky frames, returns the panel to its idle look and
        /// restarts the random boost loop.
        /// </summary>
        protected override void OnFreeSpinsEnded(Event e)
        {
            base.OnFreeSpinsEnded(e);

            _fsCount = 0;
            _wildCount = 0;
            _currentJackpotLevel = 0;
            _currentBoostLevel = 0;
            _stickyIconsScene.DrawableIcons.Clear();

            HideJackpots();
            StartRandomBoost();
            UpdateJackpotValues();
            UpdateJackpotLevelText();
        }

        /// <summary>
        /// Places a sticky frame over every wild-type or boost icon on the reel that just stopped;
        /// any of the three wild ids uses the same wild sticky frame.
        /// </summary>
        private void OnReelStopped(int reelIndex)
        {
            var viewReel = GameStateMachine.Stop.CurrentResponse.ViewReels[reelIndex];
            for (var line = 0; line < viewReel.Count; line++)
            {
                var iconId = viewReel[line];
                if (iconId == _config.Jackpot.WildIconId ||
                    iconId == _config.Jackpot.WildProgressiveIconId ||
                    iconId == _config.Jackpot.WildProgressiveFakeIconId)
                {
                    AddStickyIcon(new IconIndex(reelIndex, line, iconId), _config.Jackpot.WildProgressiveStickyIconId);
                }
                else if (iconId == _config.Jackpot.JackpotBoost1xIconId)
                {
                    AddStickyIcon(new IconIndex(reelIndex, line, iconId), _config.Jackpot.JackpotBoost1xFrameIconId);
                }
                else if (iconId == _config.Jackpot.JackpotBoost2xIconId)
                {
                    AddStickyIcon(new IconIndex(reelIndex, line, iconId), _config.Jackpot.JackpotBoost2xFrameIconId);
                }
            }
        }

        /// <summary>
        /// A scatter spin outside free spins cancels the idle random boost before the request goes
        /// out.
        /// </summary>
        protected override void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            base.OnMakeRequest(current, previous);
            if (!_freeSpinDetector.IsActive(null, current, previous) && current.IsScatter)
            {
                ResetRandomBoost();
            }
        }

        #region IListener

        /// <summary>
        /// Keeps the local free-spin count in step with the count carried by the message.
        /// </summary>
        public void Handle(UpdateCount message)
        {
            _fsCount = message.CurrentFreeSpins;
            UpdateFsCounter(_fsCount);
        }

        /// <summary>
        /// Sticky frames are dropped when the reels are accelerated for a new spin.
        /// </summary>
        public void Handle(Accelerate message)
        {
            _stickyIconsScene.DrawableIcons.Clear();
        }

        #endregion

        /// <summary>
        /// All activators follow the pulser's active state so flights and animations freeze
        /// together.
        /// </summary>
        protected override void OnActiveChanged(GameComponent pulser)
        {
            base.OnActiveChanged(pulser);
            _fsFlyActivator.Pause(!pulser.Active);
            _wildFlyActivator.Pause(!pulser.Active);
            _actionActivatorProvider.Pause(!pulser.Active);
            _randomBoostActionActivator.Pause = !pulser.Active;
        }

        private void HideFooterFreeSpinsIndicator()
        {
            MachineEnvironment.Footer.SlotFooter.RootComponent.FindById<AbstractNode>("indicator").Hidden = true;
        }

        /// <summary>
        /// Collects matching cells reel by reel and top to bottom; with isReverseOrder the reels
        /// are scanned from last to first, e.g. 5 reels give order 4, 3, 2, 1, 0.
        /// </summary>
        private List<IconIndex> GetIcons(List<List<int>> viewReels, int id, bool isReverseOrder = false)
        {
            var list = new List<IconIndex>();
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                var reelIndex = isReverseOrder ? viewReels.Count - reel - 1 : reel;
                for (var line = 0; line < viewReels[reelIndex].Count; line++)
                {
                    if (viewReels[reelIndex][line] == id)
                    {
                        list.Add(new IconIndex(reelIndex, line, id));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the panel to its idle look in one parallel action: level-up and boost defaults,
        /// free-spin fonts off, counters hidden, regular info and the dimmed final panel reset.
        /// </summary>
        private void HideJackpots()
        {
            var levelUpReset = new ParallelInterval(
                _levelUpResetAnimation,
                _boostResetAnimation,
                _fontResetAnimation,
                _fsCounter.GetAnimation("hide"),
                _wildCounter.GetAnimation("hide"),
                _jackpotHolder.GetAnimation("regular_info"),
                _jackpotLevel.GetAnimation("show"),
                _finalAnimation.GetAnimation("default"));
            _actionActivatorProvider.StartAction(levelUpReset);
        }

        /// <summary>
        /// Shows the free-spins look for the current jackpot level; _currentJackpotLevel must be a
        /// valid index into _jackpotLevelUpAnimations.
        /// </summary>
        private void ShowJackpots()
        {
            var all = new ParallelInterval(
                _jackpotLevelUpAnimations[_currentJackpotLevel].Show,
                GetJackpotSetFreeSpinFontAction(_currentJackpotLevel),
                _boostShowAnimation,
                _fsCounter.GetAnimation("show"),
                _wildCounter.GetAnimation("show"),
                _jackpotHolder.GetAnimation("fs"),
                _jackpotLevel.GetAnimation("show"));
            _actionActivatorProvider.StartAction(all);
        }

        /// <summary>
        /// Keeps the last known boost groups when the response omits them; the increase is the
        /// server level minus the local one, e.g. local 1 and server 3 give 2 boost steps.
        /// </summary>
        protected override void ParseProgressiveStates(SpinResponse spinResult, bool onStart = false)
        {
            base.ParseProgressiveStates(spinResult, onStart);

            var jackpotBoost = GetJackpotBoost(spinResult);

            if (jackpotBoost.jackpotBoostGroups != null)
            {
                _jackpotBoostGroups = jackpotBoost.jackpotBoostGroups;
            }

            if (onStart)
            {
                _currentBoostLevel = jackpotBoost.currentBoostLevel;
            }

            _jackpotBoostIncreaseValue = jackpotBoost.currentBoostLevel - _currentBoostLevel;
            _currentJackpotLevel = jackpotBoost.jackpotId;
        }

        /// <summary>
        /// Always forces doNotCount so the base never counts the jackpot values up.
        /// </summary>
        protected override void StartJackpotsAnimations(bool doNotCount = false)
        {
            base.StartJackpotsAnimations(true);
        }

        /// <summary>
        /// Jackpot values come only from the feature bet times the multiplier for this jackpot in
        /// the group of the current boost level.
        /// </summary>
        protected override double GetJackpotValue(int jackpotIndex, double prizePool, double totalBetMultiplier)
        {
            return GetBet() * _jackpotBoostGroups[_currentBoostLevel].jackpotBoostMultipliers[jackpotIndex];
        }

        protected override double GetBet()
        {
            return MachineEnvironment.BetManager.FeatureValue;
        }

        /// <summary>
        /// Staggers counter shifts by index, e.g. index 2 with a delay of 100 starts after 200.
        /// </summary>
        protected override AbstractIntervalAction GetJackpotShiftAction(LineCells countingLine, int jackpotIndex,
            double prize, bool doNotCount)
        {
            return new SequenceInterval(
                new DelayAction(jackpotIndex * _config.Jackpot.CountersShiftDelay),
                base.GetJackpotShiftAction(countingLine, jackpotIndex, prize, doNotCount));
        }

        #region Animations

        /// <summary>
        /// First throws when the response has no JACKPOT_BOOST feature or the feature has no
        /// values, so every parsed response must carry it.
        /// </summary>
        private JackpotBoostItem GetJackpotBoost(SpinResponse spinResult)
        {
            var value = spinResult.Features.First(x => x.TriggerType == "JACKPOT_BOOST")
                .Values.First();
            // As the server's object or as read from its JSON.
            return value as JackpotBoostItem ?? JObject.FromObject(value).ToObject<JackpotBoostItem>();
        }

        /// <summary>
        /// Sequence order: boost icon animations (1x then 2x), then one popup show, popup hide and
        /// boost step per level increase, then free-spin flights and finally wild flights, each
        /// flight followed by WildFlyDelay. _currentBoostAnimState advances while the list is
        /// built, not when it plays.
        /// </summary>
        private AbstractIntervalAction CreateAnimationActions(SpinResponse current, List<IconIndex> fsIcons,
            List<IconIndex> wildIcons, List<IconIndex> boost1xIcons, List<IconIndex> boost2xIcons, Awaiter<bool> awaiter)
        {
            var list = new List<AbstractIntervalAction>();
            if (boost1xIcons.Count > 0)
            {
                list.Add(GetStartIconsAnimationAction(_config.Jackpot.JackpotBoost1xIconId, boost1xIcons));
            }

            if (boost2xIcons.Count > 0)
            {
                list.Add(GetStartIconsAnimationAction(_config.Jackpot.JackpotBoost2xIconId, boost2xIcons));
            }

            for (var i = 0; i < _jackpotBoostIncreaseValue; i++)
            {
                list.Add(GetBoostPopupShowAnimation());
                list.Add(GetBoostPopupHideAnimation());
                list.Add(GetJackpotBoostAction(_currentBoostAnimState++));
            }

            foreach (var fsIcon in fsIcons)
            {
                list.Add(GetStartFsFlyAction(fsIcon.Reel, fsIcon.Line, awaiter));
                list.Add(new DelayAction(_config.Jackpot.WildFlyDelay));
            }

            foreach (var wildIcon in wildIcons)
            {
                list.Add(GetStartWildFlyAction(wildIcon.Reel, wildIcon.Line, awaiter));
                list.Add(new DelayAction(_config.Jackpot.WildFlyDelay));
            }

            return new SequenceInterval(list);
        }

        /// <summary>
        /// Starts the animation on all given icons at once, then waits for the length of the icon's
        /// default ("" key) action.
        /// </summary>
        private AbstractIntervalAction GetStartIconsAnimationAction(int iconId, List<IconIndex> icons)
        {
            var duration = _reelEngine.IconModel.Icon(iconId).GetActions()[""].DurationInMilliseconds;
            var items = new List<AbstractIntervalAction>();
            foreach (var icon in icons)
            {
                items.Add(new FuncIntervalAction(() =>
                {
                    StartAnimationOnIcon(icon);
                }, true));
            }

            return new SequenceInterval(
                new ParallelInterval(items),
                new DelayAction(duration));
        }

        private AbstractIntervalAction GetJackpotSetFreeSpinFontAction(int jpIndex)
        {
            return new FuncIntervalAction(() => { TurnOnFreeSpinFont(jpIndex); }, true);
        }

        /// <summary>
        /// Switches only the given jackpot to the free-spins font; callers reset the others first
        /// with _fontResetAnimation.
        /// </summary>
        private void TurnOnFreeSpinFont(int jpIndex)
        {
            (_jackpotItems[jpIndex].CountingLine as Slot174LineCells).SetFreeSpinMode(true);
            UpdateJackpotValues();
        }

        private void TurnOffFreeSpinFont()
        {
            _jackpotItems.ForEach(x => (x.CountingLine as Slot174LineCells).SetFreeSpinMode(false));
            UpdateJackpotValues();
        }

        /// <summary>
        /// The variant cycles with the level, e.g. 3 variants and level 4 uses variant 1; the
        /// callback raises the boost level by one and refreshes text and values.
        /// </summary>
        private AbstractIntervalAction GetJackpotBoostAction(int jackpotBoostLevel)
        {
            return new ParallelInterval(
                _jackpotBoostAnimations[jackpotBoostLevel % _jackpotBoostAnimations.Count].Anim,
                ZALVETIA.Machines.Shared.Utils.GetPlaySoundAnimation(_boostSound),
                new FuncIntervalAction(() =>
                {
                    IncreaseJackpotBoostLevel();
                    UpdateJackpotLevelText();
                    UpdateJackpotValues();
                }, true));
        }

        /// <summary>
        /// Like the boost step but on the idle panel: it switches the holder to "regular", hides
        /// the level badge to "default" and plays the regular boost sound.
        /// </summary>
        private AbstractIntervalAction GetJackpotRandomBoostAction(int jackpotBoostLevel)
        {
            return new ParallelInterval(
                _jackpotRandomBoostAnimations[jackpotBoostLevel % _jackpotRandomBoostAnimations.Count].Anim,
                _jackpotHolder.GetAnimation("regular"),
                _jackpotLevel.GetAnimation("default"),
                new FuncIntervalAction(() =>
                {
                    IncreaseJackpotBoostLevel();
                    UpdateJackpotLevelText();
                    UpdateJackpotValues();
                    ZALVETIA.Machines.Shared.Utils.PlaySound(_randomBoostSound);
                }, true));
        }

        private AbstractIntervalAction GetBoostPopupShowAnimation()
        {
            return _jackpotBoostPopup.GetAnimation("show");
        }

        private AbstractIntervalAction GetBoostPopupHideAnimation()
        {
            return _jackpotBoostPopup.GetAnimation("hide");
        }

        /// <summary>
        /// Plays the level-up for _currentJackpotLevel while resetting every font and then
        /// highlighting that jackpot's font.
        /// </summary>
        private AbstractIntervalAction GetJackpoLevelUpAction()
        {
            return new ParallelInterval(
                _jackpotLevelUpAnimations[_currentJackpotLevel].Anim,
                new SequenceInterval(
                    _fontResetAnimation,
                    GetJackpotSetFreeSpinFontAction(_currentJackpotLevel)),
                ZALVETIA.Machines.Shared.Utils.GetPlaySoundAnimation(_levelUpSound));
        }

        /// <summary>
        /// Each landing adds one free spin to the local count and pulses the free-spin counter.
        /// </summary>
        private AbstractIntervalAction GetStartFsFlyAction(int reel, int line, Awaiter<bool> awaiter)
        {
            void start(GameComponent x)
            {
                _fsIconFlySound.PlaySound();
            }

            void end()
            {
                _fsIconHitSound.PlaySound();
                var value = ++_fsCount;
                UpdateFsCounter(value);
                _actionActivatorProvider.StartAction(_fsCounter.GetAnimation("anim"));
            }

            return new FuncIntervalAction(() => { _fsFlyActivator.StartFlying(0, reel, line, start, end); }, true);
        }

        /// <summary>
        /// Each wild adds a reference when its flight starts and releases it once landed, after the
        /// level-up animation when the new count hits a checkpoint, so the awaiter can outlast the
        /// sequence in Run.
        /// </summary>
        private AbstractIntervalAction GetStartWildFlyAction(int reel, int line, Awaiter<bool> awaiter)
        {
            void start(GameComponent x)
            {
                awaiter.AddRef();
                _wildIconFlySound.PlaySound();
            }

            void end()
            {
                _wildCount++;
                var limit = false;
                // Clamps at the maximum; a clamped landing never triggers a level-up.
                if (_wildCount > _wildMaxCount)
                {
                    limit = true;
                    _wildCount = _wildMaxCount;
                }

                _wildIconHitSound.PlaySound();
                UpdateWildCounter(_wildCount);

                if (!limit && _jackpotCheckpoints.Contains(_wildCount))
                {
                    var upAnimation = GetJackpoLevelUpAction();
                    _actionActivatorProvider.StartAction(upAnimation, () => { awaiter.Release(); });
                }
                else
                {
                    awaiter.Release();
                }

                _actionActivatorProvider.StartAction(_wildCounter.GetAnimation("anim"));
            }

            return new FuncIntervalAction(() => { _wildFlyActivator.StartFlying(0, reel, line, start, end); }, true);
        }

        /// <summary>
        /// Returns null when the progressive states are not a List&lt;ProgressiveState&gt; or
        /// contain no entry with the wild progressive id.
        /// </summary>
        private ProgressiveState GetWildProgressState(SpinResponse current)
        {
            var list = current.ProgressiveStates as List<ProgressiveState>;
            if (list == null)
            {
                return null;
            }

            return list.FirstOrDefault(x => x.id == _config.Jackpot.WildPrigressiveId);
        }

        private int GetCurrentWildProgress(SpinResponse current)
        {
            var jackpot = GetWildProgressState(current);
            if (jackpot != null)
            {
                return jackpot.currentProgress;
            }

            return 0;
        }

        private int GetWildProgressSize(SpinResponse current)
        {
            var jackpot = GetWildProgressState(current);
            if (jackpot != null)
            {
                return jackpot.progressiveSize;
            }

            return 0;
        }

        /// <summary>
        /// Keeps only JACKPOT_BOOST checkpoints, using their coordinate as the wild count; returns
        /// an empty list when the wild progressive is missing.
        /// </summary>
        private List<int> GetJackpotCheckpoints(SpinResponse current)
        {
            var list = new List<int>();
            var progressiveStates = current.ProgressiveStates as List<ProgressiveState>;
            if (progressiveStates == null)
            {
                return list;
            }

            var json = progressiveStates.FirstOrDefault(x => x.id == _config.Jackpot.WildPrigressiveId);
            if (json == null)
            {
                return list;
            }

            foreach (var checkpoint in json.checkpoints)
            {
                if (checkpoint.winType == "JACKPOT_BOOST")
                {
                    list.Add(checkpoint.coordinate);
                }
            }

            return list;
        }

        protected override CellPropsProvider GetCellPropsProvider()
        {
            // Adds a cell shift of 0.15 for the '1' character on top of the base provider's
            // settings.
            return base.GetCellPropsProvider().WithCellShift('1', 0.15f);
        }

        /// <summary>
        /// Runs the default ("" key) animation on the stopped icon and plays its sound when
        /// _jackpotBoostIconsSounds has an entry for icon.DrawableIndex.
        /// </summary>
        private void StartAnimationOnIcon(IconIndex icon)
        {
            var iconEntity = _reelEngine.GetStopedEntity(icon.Reel, icon.Line);
            _reelEngine?.StartAnimation(iconEntity, string.Empty);

            SoundPlayerNode sound;
            if (_jackpotBoostIconsSounds.TryGetValue(icon.DrawableIndex, out sound))
            {
                sound.Play();
            }
        }

        /// <summary>
        /// Adds a frame icon at the cell's position and posts "anim" to its first child so the
        /// frame animates.
        /// </summary>
        private void AddStickyIcon(IconIndex icon, int frameIconId)
        {
            var iconObj = _reelEngine.IconModel.Icon(frameIconId, false, 0);
            var drawableIcon = new IconsInfo()
            {
                Icon = iconObj,
                Id = frameIconId,
                Position = PositionInReels(icon)
            };
            _stickyIconsScene.DrawableIcons.Add(drawableIcon);

            var iconComponent = iconObj as AbstractNode;
            var iconComponentChild = iconComponent.Children[0];
            if (iconComponentChild == null)
            {
                return;
            }

            iconComponentChild.PostStateMachineEvent("anim");
        }

        private void IncreaseJackpotBoostLevel()
        {
            _currentBoostLevel++;
        }

        private void UpdateFsCounter(int count)
        {
            _fsCounterText.TextRenderer.Text = count.ToCommaSeparatedString();
        }

        private void UpdateWildCounter(int count)
        {
            _wildCounterText.TextRenderer.Text = count.ToCommaSeparatedString();
        }

        /// <summary>
        /// Refreshes jackpot values without counting, which shows the multipliers of the current
        /// boost level at once.
        /// </summary>
        private void UpdateJackpotValues()
        {
            UpdateJackpots(true);
            StartJackpotsAnimations(true);
        }

        /// <summary>
        /// The level is shown one-based, e.g. _currentBoostLevel 0 displays "1".
        /// </summary>
        private void UpdateJackpotLevelText()
        {
            _jackpotLevelText.TextRenderer.Text = (_currentBoostLevel + 1).ToString();
        }

        /// <summary>
        /// Replaces any action on the random boost activator with a new endless show/hide loop.
        /// </summary>
        private void StartRandomBoost()
        {
            _randomBoostActionActivator.Action = GetRandomBoostAction();
            _randomBoostActionActivator.Start();
        }

        /// <summary>
        /// Stops the loop and, only when a boost is currently shown, plays the reset on the same
        /// activator.
        /// </summary>
        private void ResetRandomBoost()
        {
            _randomBoostActionActivator.Stop();
            if (_isRandomBoostActive)
            {
                _isRandomBoostActive = false;
                _randomBoostActionActivator.Action = _randomBoostResetAnimation;
                _randomBoostActionActivator.Start();
            }
        }

        /// <summary>
        /// Loops forever: wait RandomBoostShowInterval, show a random boost, wait
        /// RandomBoostHideInterval, hide it.
        /// </summary>
        private AbstractIntervalAction GetRandomBoostAction()
        {
            return new RepeatInterval(new SequenceInterval(
                new DelayAction(_config.Jackpot.RandomBoostShowInterval),
                new FuncIntervalAction(() => { ShowJackpotRandomBoost(true); }, true),
                new DelayAction(_config.Jackpot.RandomBoostHideInterval),
                new FuncIntervalAction(() => { ShowJackpotRandomBoost(false); }, true)
            ));
        }

        /// <summary>
        /// Plays the "jp_{level}" state of the dimmed panel for the current jackpot level between
        /// two configured delays.
        /// </summary>
        public AbstractIntervalAction GetFinalJackpotAnimation()
        {
            return new SequenceInterval(
                new DelayAction(_config.Jackpot.DelayBeforeShowFinalAnimation),
                _finalAnimation.GetAnimation($"jp_{_currentJackpotLevel}"),
                new DelayAction(_config.Jackpot.FinalAnimationShowTime));
        }

        /// <summary>
        /// Does nothing during scatter spins, free spins or before any response exists.
        /// </summary>
        private void ShowJackpotRandomBoost(bool show)
        {
            var response = GameStateMachine.Stop.CurrentResponse;
            if (response == null || response.IsScatter || response.FreeSpins.Count > 0)
            {
                return;
            }

            if (show)
            {
                var levels = _config.Jackpot.RandomBoostLevels;
                var level = levels[_random.Next(levels.Length)];
                // Config levels are 1-based while _currentBoostLevel is 0-based. A config level of
                // 3 selects boost group 2 and displays "3". The queued action adds the last step.
                _currentBoostLevel = level - 2;
                _isRandomBoostActive = true;

                _actionActivatorProvider.StartAction(GetJackpotRandomBoostAction(_currentBoostAnimState++));
            }
            else
            {
                // Hiding drops the level back to 0 and plays the shared reset, which refreshes
                // values and text.
                _currentBoostLevel = 0;
                _isRandomBoostActive = false;
                _actionActivatorProvider.StartAction(_randomBoostResetAnimation);
            }
        }

        /// <summary>
        /// Only acts during free spins; the awaiter keeps one reference for the whole sequence plus
        /// one per wild in flight.
        /// </summary>
        public override void Run(Awaiter<bool> awaiter)
        {
            var current = GameStateMachine.Stop.CurrentResponse;
            var previous = GameStateMachine.Stop.PreviousResponse;

            if (!_freeSpinDetector.IsActive(null, current, previous))
            {
                return;
            }

            ParseProgressiveStates(current);

            // With no boost steps to play, values are refreshed now; otherwise each boost step
            // refreshes them as it plays.
            if (_jackpotBoostIncreaseValue <= 0)
            {
                UpdateJackpots(true);
                StartJackpotsAnimations(true);
            }

            var fsIcons = GetIcons(current.ViewReels, _config.Jackpot.OneMoreFreeSpinIconId, true);
            var wildIcons = GetIcons(current.ViewReels, _config.Jackpot.WildProgressiveIconId);
            // Drops trailing wild flights beyond the progress limit, e.g. count 18, 4 wilds and
            // max 20 give 2 extra, so only the first 2 fly.
            var wildIconsLimit = _wildCount + wildIcons.Count - _wildMaxCount;
            if (wildIconsLimit > 0)
            {
                wildIcons.RemoveRange(wildIcons.Count - wildIconsLimit, wildIconsLimit);
            }

            // Nothing is queued and no reference taken when there are no flights and no boost
            // steps.
            if (fsIcons.Count > 0 || wildIcons.Count > 0 || _jackpotBoostIncreaseValue > 0)
            {
                awaiter.AddRef();
                var boost1xIcons = GetIcons(current.ViewReels, _config.Jackpot.JackpotBoost1xIconId);
                var boost2xIcons = GetIcons(current.ViewReels, _config.Jackpot.JackpotBoost2xIconId);
                var actions = CreateAnimationActions(
                    GameStateMachine.Stop.CurrentResponse,
                    fsIcons,
                    wildIcons, 
                    boost1xIcons,
                    boost2xIcons,
                    awaiter);
                _actionActivatorProvider.StartAction(actions, ()=> awaiter.Release());
            }
        }

        #endregion
        
        /// <summary>
        /// Pairs the entry animation (Show) with the repeated highlight (Anim) for one jackpot or
        /// boost index.
        /// </summary>
        private class JackpotAnimations
        {
            public readonly AbstractIntervalAction Show;
            public readonly AbstractIntervalAction Anim;

            public JackpotAnimations(AbstractIntervalAction show, AbstractIntervalAction anim)
            {
                Show = show;
                Anim = anim;
            }
        }
    }
}
