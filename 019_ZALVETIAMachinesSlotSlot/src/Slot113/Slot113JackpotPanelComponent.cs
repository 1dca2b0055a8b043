/*
 * Drives a panel of five progressive jackpot counters, plays anticipation on jackpot icons as
 * reels stop, and runs the jackpot win sequence after a spin. Spin responses come in at game start
 * (InitGameOnParamedEntered) and on each spin request (MakeRequestOnParamedEntered).
 * ParseProgressiveStates copies them into _jackpotItems, UpdateJackpots turns that data into a
 * start and target value per counter, and StartJackpotsAnimations replaces the running count-up
 * with new interpolations. Bet, free-spin and stop events change the same item state. Run, called
 * as a runner after reels stop, plays the win animations, shows the popup, recounts the counters
 * and reports the win. OnGameSceneLoaded must fill each item's Text before any counting animation
 * ticks, because the ValueChange handler writes to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    #region Jackpot

    internal class Slot113JackpotPanelComponent : Slot113BaseWildComponent, IRunnerComponent
        , IListener<BetChanged>
        , IListener<Start>
        , IListener<End>
        , IListener<Accelerate>
        , IListener<StopPressed>
    {
        /// <summary>
        /// Per-jackpot state: PrevValue and CurValue are the start and target of the counting
        /// animation, and IsWin marks a jackpot whose progressive state carried checkpoints.
        /// IsAfterWin keeps the IsWin value from the previous parse.
        /// </summary>
        public class JackpotItem
        {
            public GameComponent Text;
            public List<GameComponent> WinAnimations;
            public AbstractIntervalAction CountingAnimation;
            public double PrizePool;
            public double Multiplier;
            public double PrevValue;
            public double CurValue;
            public bool IsWin;
            public bool IsAfterWin;
            public long WinAmount; 
            public int DoubloonCount;
        }

        private GameComponent _jackpotHolder;
        private GameComponent _jackpotDarkness;
        /// <summary>
        /// Built at field initialization so that indexes 0 to 4 exist before the scene loads; index
        /// i is bound to scene object "any_jackpot_(4-i)".
        /// </summary>
        private JackpotItem[] _jackpotItems = Enumerable.Range(0, JACKPOTS_COUNT).Select(x => new JackpotItem()).ToArray();

        /// <summary>
        /// Duration in milliseconds of the normal count-up toward the target value.
        /// </summary>
        private const int COUNTING_TIME = 30000;
        /// <summary>
        /// Time in milliseconds that Run leaves for a winning counter to finish counting.
        /// </summary>
        private const int WINNING_JACKPOT_COUNTING_TIME = 2000;
        private const int JACKPOTS_COUNT = 5;

        /// <summary>
        /// DO_NOT_COUNT_UNTIL and COUNTING_DELTA bound the gap between the shown and target values
        /// during a spin (see UpdateJackpots).
        /// </summary>
        private const double DO_NOT_COUNT_UNTIL = 100;
        private const double COUNTING_DELTA = 1000;
        private const string ANTICIPATION_SOUND_PATTERN = "anticipationSound_{0}_{1}";
        private const string JACKPOT_ICON_ANTICIPATION_PATTERN = "repeated";
        private const string JACKPOT_ICON_WIN_PATTERN = "anim";

        private const int JACKPOT_DOUBLOON = 1;
        private const int DOUBLE_JACKPOT_DOUBLOON = 2;

        private SoundPlayerSceneObject[] _anticipationSounds;
        /// <summary>
        /// Icon entities given the looping anticipation animation; Run stops them, and Accelerate
        /// clears the list at the next spin.
        /// </summary>
        private List<Entity> _anticipatedEntities = new List<Entity>();
        /// <summary>
        /// Set by StopPressed and cleared by Accelerate; while it is true, OnReelStopped plays no
        /// anticipation.
        /// </summary>
        private bool _isStoppedByUser;

        private int _jackpotIconsWinAnimationTime;

        private LandingCalculator _landingCalculator;

        private SlotPopupController _slotPopupController;


        public Slot113JackpotPanelComponent(Slot113Config config, Slot113DoorOpenerComponent doorOpenerComponent)
            : base(config, doorOpenerComponent)
        {
        }

        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);

            _jackpotHolder = scene.FindById("jackpot");
            _jackpotDarkness = scene.FindById("jackpot_darkness");

            _jackpotItems.ForEach(x => x.WinAnimations = new List<GameComponent>());

            // Names are reversed: playerIndex 0 binds "any_jackpot_4" and playerIndex 4 binds
            // "any_jackpot_0". The FindById result is used without a check, so all five holders
            // must exist.
            for (int playerIndex = 0; playerIndex < JACKPOTS_COUNT; playerIndex++)
            {
                var text = "any_jackpot_" + (JACKPOTS_COUNT - playerIndex - 1);
                _jackpotItems[playerIndex].Text = _jackpotHolder.FindById<SceneObject>(text).FindById<BitmapTextSceneObject>("digital_txt");
                // Win animation objects are optional, and AddWinAnimation skips the missing ones.
                AddWinAnimation(_jackpotHolder, _jackpotItems[playerIndex].WinAnimations, text + "_win");
                AddWinAnimation(_jackpotHolder, _jackpotItems[playerIndex].WinAnimations, text + "_win_darkness");
            }

            _landingCalculator = new LandingCalculator(_config.MaxJackpotsOnReels, Slot113Helper.JACKPOT_ICONS, _config.JackpotMinimumIconsToWin);
        }

        private void AddWinAnimation(GameComponent holder, List<GameComponent> animations, string name)
        {
            var animation = holder.FindById<SceneObject>(name);
            if (animation != null)
            {
                animations.Add(animation);
            }
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();

            // The null checks let Unsubscribe run whether or not Initialize and ProcessEnvironment
            // ever subscribed.
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
            }

            if (_reelEngine != null)
            {
                _reelEngine.ReelStoped -= OnReelStopped;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            GameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;

            _slotPopupController = new SlotPopupController(MachineEnvironment.EventAggregator);
        }

        public override void Deinitialize()
        {
            base.Deinitialize();

            // Stops the counting animation that StartJackpotsAnimations started.
            GetActionActivator().Stop();
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            // One sound per reel column. An entry stays null when its sound object holds no
            // SoundPlayerSceneObject, and OnReelStopped checks for that.
            _anticipationSounds = new SoundPlayerSceneObject[MachineEnvironment.SlotParams.SlotColumns];
            for (int reelIndex = 0, reelsCount = MachineEnvironment.SlotParams.SlotColumns; reelIndex < reelsCount; reelIndex++)
            {
                _anticipationSounds[reelIndex] = MachineEnvironment
                    .SoundsScene
                    .FindById<SceneObject>(string.Format(ANTICIPATION_SOUND_PATTERN, 13, reelIndex))
                    .FindByType<SoundPlayerSceneObject>()
                    .FirstOrDefault();
            }

            // Registers this component for the BetChanged, Start, End, Accelerate and StopPressed
            // handlers below.
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unload(LoadContext context)
        {
            base.Unload(context);

            MachineEnvironment.EventAggregator.RemoveListener(this);
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();

            _reelEngine.ReelStoped += OnReelStopped;
        }

        protected override void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            base.InitGameOnParamedEntered(current, previous);

            var jackpotIcon = MachineEnvironment.IconModel.Icon(13);
            // Length of the jackpot icon's "anim" action plus a 500 ms margin; Run waits this long
            // before opening the popup.
            _jackpotIconsWinAnimationTime = (int)jackpotIcon.GetActions()[JACKPOT_ICON_WIN_PATTERN].DurationInMilliseconds + 500;

            // isInit keeps a jackpot that already has checkpoints in the restored response from
            // being flagged as a new win.
            ParseProgressiveStates(current, true);
            UpdateJackpots(false);
            // Entering the game in free spins freezes the counters, because PrevValue is set equal
            // to CurValue.
            if (current.FreeSpins.Count > 0)
            {
                OnFreeSpinsStart();
            }
            StartJackpotsAnimations();
        }

        private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // Ignored during free spins, so the counters stay frozen until End.
            if (current == null || _slotStateListener.IsFreeSpins)
            {
                return;
            }

            // Anticipation is worked out from the new ViewReels before the reels stop; the parse
            // must come before UpdateJackpots, which reads the parsed values.
            CheckAnticipation(current);
            ParseProgressiveStates(current);
            UpdateJackpots(true);
            StartJackpotsAnimations();
        }

        #region Event handlers

        public void Handle(BetChanged message)
        {
            UpdateJackpots(false);
            StartJackpotsAnimations();
        }

        /// <summary>
        /// Free spins start: each counter's animation runs from CurValue to CurValue, so the digits
        /// hold still.
        /// </summary>
        public void Handle(Start e)
        {
            OnFreeSpinsStart();
            StartJackpotsAnimations();
        }

        public void Handle(End e)
        {
            UpdateJackpots(false);
            StartJackpotsAnimations();
        }

        /// <summary>
        /// A new spin begins. Run has already stopped the previous animations, so the list and the
        /// user-stop flag are simply reset.
        /// </summary>
        public void Handle(Accelerate message)
        {
            _anticipatedEntities.Clear();
            _isStoppedByUser = false;
        }

        public void Handle(StopPressed message)
        {
            _isStoppedByUser = true;
        }


        #endregion


        private void CheckAnticipation(SpinResponse spinResult)
        {
            _landingCalculator.ProcessViewReels(spinResult.ViewReels);
        }

        public bool IsReelAnticipated(int reel)
        {
            return _landingCalculator.IsLandingAllowed(reel);
        }

        private void OnReelStopped(int reelIndex)
        {
            // No anticipation after a manual stop or before a stop response exists.
            if (_isStoppedByUser || GameStateMachine == null || GameStateMachine.Stop.CurrentResponse == null)
            {
                return;
            }

            List<List<int>> viewReels = GameStateMachine.Stop.CurrentResponse.ViewReels;

            // When this reel is not anticipated but a jackpot icon lands on it, every anticipation
            // animation started on earlier reels is stopped.
            if (!IsReelAnticipated(reelIndex))
            {
                if (Slot113Helper.IsJackpotIconOnReel(viewReels, reelIndex))
                {
                    //stop animations
                    _anticipatedEntities.ForEach(entity =>
                    {
                        _reelEngine.StopAnimation(entity, JACKPOT_ICON_ANTICIPATION_PATTERN);
                    });
                }
                return;
            }

            var soundPlayed = false;

            var losedReelView = viewReels[reelIndex];

            int countOfInReel = losedReelView.Count;
            // Play anticipation on jackpot icons
            for (int i = 0; i < countOfInReel; i++)
            {
                // Each jackpot icon on the reel gets the looping "repeated" animation and is
                // tracked for a later stop. The sound flag is set even when no entity is found.
                if (Slot113Helper.JACKPOT_ICONS.Contains(losedReelView[i]))
                {
                    Entity nowIsForcedStopedEntity = _reelEngine.GetForceStopedEntity(reelIndex, i);
                    if (nowIsForcedStopedEntity != null)
                    {
                        _reelEngine.StartAnimation(nowIsForcedStopedEntity, JACKPOT_ICON_ANTICIPATION_PATTERN);
                        _anticipatedEntities.Add(nowIsForcedStopedEntity);
                    }
                    soundPlayed = true;
                }
            }

            // The reel's anticipation sound plays at most once per reel stop, whatever the number
            // of jackpot icons.
            if (soundPlayed && _anticipationSounds[reelIndex] != null)
            {
                _anticipationSounds[reelIndex].Play();
            }
        }

        private void ShowDarkness(bool visible)
        {
            if (_jackpotDarkness != null)
            {
                // "fs" shows the darkening layer and "empty" hides it.
                _jackpotDarkness.PostStateMachineEvent(visible ? "fs" : "empty");
            }
        }

        private void ParseProgressiveStates(SpinResponse spinResult, bool isInit = false)
        {
            if (spinResult == null) return;

            var progressiveStates = spinResult.ProgressiveStates as List<ProgressiveState>;
            if (progressiveStates == null) return;

            for (int i = 0; i < progressiveStates.Count; i++)
            {
                var state = progressiveStates[i];
                // Progressive ids are 1-based. Ids outside 1 to 5 are skipped, and items not in
                // the list keep their old flags.
                int index = state.id - 1;
                if (index < 0 || index >= JACKPOTS_COUNT)
                {
                    continue;
                }

                var data = _jackpotItems[index];

                data.IsAfterWin = data.IsWin;
                data.IsWin = false;
                data.PrizePool = state.coinsPrizePool;
                if (state.checkpoints != null)
                {
                    // Any non-null checkpoint list counts as a win, except during init. When
                    // several checkpoints share a win type, the last one wins. With no multiplier
                    // checkpoint, the multiplier stays 1.
                    data.IsWin = !isInit;
                    var totalPrize = 0d;
                    var totalMultiplier = 1d;
                    for (int j = 0; j < state.checkpoints.Count; j++)
                    {
                        var checkpoint = state.checkpoints[j];
                        switch (checkpoint.winType)
                        {
                            case "COLLECT_TOTAL_BET_MULTIPLIER_PRIZE":
                                totalMultiplier = checkpoint.ValueAsDouble();
                                break;
                            case "COLLECT_COINS_PRIZE_POOL":
                                totalPrize = checkpoint.ValueAsDouble();
                                break;
                        }
                    }

                    data.Multiplier = totalMultiplier;
                    // Example: bet 10, 25 lines, multiplier 100, prize 5000 gives 10*25*100+5000 =
                    // 30000.
                    data.WinAmount = (long)Math.Round((double)spinResult.Bet.Value * spinResult.LinesCount * totalMultiplier + totalPrize);

                    // Counts icons on every view reel: each icon 13 adds 1 and each icon 16 adds
                    // 2, so three 13s and one 16 give 5.
                    data.DoubloonCount = 0;
                    foreach (var viewReel in spinResult.ViewReels)
                    {
                        foreach (var iconID in viewReel)
                        {
                            if (iconID == 13)
                            {
                                data.DoubloonCount++;
                            }
                            else if (iconID == 16)
                            {
                                data.DoubloonCount += DOUBLE_JACKPOT_DOUBLOON;
                            }
                        }
                    }
                }
            }
        }

        private void UpdateJackpots(bool onSpin)
        {
            for (int i = 0; i < JACKPOTS_COUNT; i++)
            {
                var data = _jackpotItems[i];

                long totalBet = MachineEnvironment.BetManager.TotalFeatureValue;
                double multiplier = data.Multiplier;
                double prizePool = data.PrizePool;

                // The target is prizePool + totalBet*multiplier. Outside a spin, a jackpot still
                // flagged IsWin drops the prize pool and shows only the bet part. Multiplier stays
                // 0 until a checkpoint sets it.
                double value = (!onSpin && data.IsWin ? 0 : prizePool) + totalBet * multiplier;

                data.CurValue = value;

                if (onSpin && !data.IsAfterWin)
                {
                    // During a spin: prev 5000 and cur 5050 give a delta of 50, below 100, so the
                    // value snaps with no count. Cur 8000 gives 3000, above 1000, so counting
                    // starts at 7000. Deltas from 100 to 1000 keep the current start. A negative
                    // delta also snaps.
                    var delta = data.CurValue - data.PrevValue;
                    if (delta < DO_NOT_COUNT_UNTIL)
                    {
                        data.PrevValue = data.CurValue;
                    }
                    else if (delta > COUNTING_DELTA)
                    {
                        data.PrevValue = data.CurValue - COUNTING_DELTA;
                    }
                }
                else
                {
                    // Otherwise the count starts at most 1000 below the target, or at half of it:
                    // cur 600 gives prev 300, and cur 5000 gives prev 4000.
                    var dx = data.CurValue > COUNTING_DELTA ? COUNTING_DELTA : data.CurValue / 2;
                    data.PrevValue = data.CurValue - dx;
                }
            }
        }

        private void OnFreeSpinsStart()
        {
            for (int i = 0; i < JACKPOTS_COUNT; i++)
            {
                var data = _jackpotItems[i];
                data.PrevValue = data.CurValue;
            }
        }

        private void StartJackpotsAnimations()
        {
            var animations = new List<AbstractIntervalAction>();

            for (int i = 0; i < JACKPOTS_COUNT; i++)
            {
                // A for-loop variable is shared across iterations, so the lambda needs this
                // per-iteration copy to update its own item.
                var closure = i;
                var animation = new InterpolateIntervalAction<double>()
                    .WithParameters(COUNTING_TIME, _jackpotItems[i].PrevValue, _jackpotItems[i].CurValue, MathHelper.LinearInterpolation);

                animation.ValueChange += x =>
                {
                    // Writing the value back to PrevValue means a later restart continues from the
                    // number on screen, not from the old start.
                    _jackpotItems[closure].PrevValue = x;
                    _jackpotItems[closure].Text.GetFormattedTextLine().Text = Math.Round(x).ToCommaSeparatedString();
                };

                _jackpotItems[i].CountingAnimation = animation;

                animations.Add(animation);
            }

            // Stops the previous parallel action first, so only one set of counting animations
            // drives the texts.
            GetActionActivator().Stop();
            GetActionActivator(new ParallelInterval(animations)).Start();
        }

        private async Task ShowPopup(long winAmount, int doubloonCount)
        {
            // The popup is disposed once ShowAsync completes or throws.
            using (var popup = new Slot113JackpotPopup(MachineEnvironment))
            {
                popup.Init(doubloonCount, winAmount);

                await _slotPopupController.ShowAsync(popup);
            }
        }

        private List<Entity> GetJackpotEntities(List<List<int>> viewReels)
        {
            List<Entity> jackpotEntities = new List<Entity>();
            // Collects the stopped entity for every jackpot icon on every reel; positions with no
            // entity are skipped.
            for (int reelIndex = 0; reelIndex < viewReels.Count; reelIndex++)
            {
                for (int iconIndex = 0; iconIndex < viewReels[reelIndex].Count; iconIndex++)
                {
                    if (Slot113Helper.JACKPOT_ICONS.Contains(viewReels[reelIndex][iconIndex]))
                    {
                        var nowIsStopedEntity = _reelEngine.GetStopedEntity(reelIndex, iconIndex);
                        if (nowIsStopedEntity != null)
                        {
                            jackpotEntities.Add(nowIsStopedEntity);
                        }
                    }
                }
            }

            return jackpotEntities;
        }

        public async void Run(Awaiter<bool> awaiter)
        {
            if (_slotStateListener.IsFreeSpins)
                return;

            var spinResponse = GameStateMachine.Stop.CurrentResponse;
            var viewReels = spinResponse.ViewReels;
            // Only the first won jackpot (lowest index) is shown, even if several are flagged.
            var winItem = _jackpotItems.FirstOrDefault(x => x.IsWin);

            // Anticipation animations are stopped on every non-free-spin run, whether or not a
            // jackpot was won.
            _anticipatedEntities.ForEach(entity =>
            {
                _reelEngine.StopAnimation(entity, JACKPOT_ICON_ANTICIPATION_PATTERN);
            });
            _anticipatedEntities.Clear();

            if (winItem == null || spinResponse == null)
            {
                return;
            }

            // AddRef holds the awaiter until Release, so game flow waits for the whole win
            // sequence.
            awaiter.AddRef();

            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();

            var winEntities = GetJackpotEntities(viewReels);

            winEntities.ForEach(entity => _reelEngine.StartAnimation(entity, JACKPOT_ICON_WIN_PATTERN));
            // Posting "default" before "show" restarts the win animation from its beginning.
            winItem.WinAnimations.ForEach(x => x.PostStateMachineEvent("default"));
            winItem.WinAnimations.ForEach(x => x.PostStateMachineEvent("show"));
            ShowDarkness(true);

            if (winItem.CountingAnimation != null)
            {
                // Setting the duration to the elapsed time plus 2000 ms makes the winning counter
                // finish its remaining count in about two seconds.
                winItem.CountingAnimation.DurationInMilliseconds = (int)Math.Round(winItem.CountingAnimation.ElapsedTime + WINNING_JACKPOT_COUNTING_TIME);
            }

            try
            {
                // If the machine's token is cancelled during the wait or the popup, execution
                // jumps to the cleanup below.
                await GameTimer.Wait(_jackpotIconsWinAnimationTime, token: MachineEnvironment.CancellationTokenSource.Token);

                await ShowPopup(winItem.WinAmount, winItem.DoubloonCount);
            }
            catch (OperationCanceledException)
            { /* So what? Lets return */ }

            winEntities.ForEach(entity => _reelEngine.StopAnimation(entity, JACKPOT_ICON_WIN_PATTERN));
            winItem.WinAnimations.ForEach(x => x.PostStateMachineEvent("default"));

            awaiter.Release();
            ShowDarkness(false);
            // IsWin is still set, so this recount shows the won jackpot with its prize pool
            // removed.
            UpdateJackpots(false);
            StartJackpotsAnimations();

            // The reported win is the jackpot amount plus the spin's own win.
            MachineEnvironment.EventAggregator.SendMessage(new Win(winItem.WinAmount + spinResponse.WinAmount, 0));

            // PopupIsClosed is sent only when the response has no scatter, no bonus and no random
            // multiplier.
            if (!spinResponse.IsScatter && !spinResponse.IsBonus && !Slot113Helper.IsRandomMultiplierReceived(spinResponse))
            {
                MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
            }
        }
    }

    #endregion
}
