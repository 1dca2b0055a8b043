using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.FooterEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot
{
    /// <summary>
    /// A panel of progressive jackpots (its helper says how many, from which state id, and which icons are its jackpot
    /// icons): each counter rolls from its last value to the bet's share plus its prize pool, the jackpot icons of a
    /// reel that can still bring a win are anticipated, and, as a runner after the spin, a won jackpot shows its icons
    /// and item, then its popup, before the win is reported. While its helper holds it inactive (in free spins) the
    /// counters stay where they are. The machine hooks its game's start and requests and its reels' stops up.
    /// </summary>
    public abstract class BaseJackpotPanelComponent : EnvironmentComponent, IRunnerComponent,
        IListener<BetChanged>, IListener<Start>, IListener<End>, IListener<Accelerate>, IListener<StopPressed>
    {
        protected const string AnticipationAnimation = "repeated";
        protected const string WinAnimation = "anim";
        /// <summary>The free spins' mode id while no free spins run.</summary>
        protected const int NoFreeSpinsModeId = -1;
        private const string AnticipationSoundPattern = "anticipationSound_{0}_{1}";
        private const string JackpotHolder = "jackpot";

        protected readonly IBaseJackpotPanelHelper _helper;
        protected readonly Slot134JackpotItem[] _jackpotItems;
        protected readonly List<JackpotEntity> _anticipatedEntities = new List<JackpotEntity>();
        protected LandingCalculator _landingCalculator;
        protected ISoundPlayerWrapper[] _anticipationSounds = new ISoundPlayerWrapper[0];
        protected SlotPopupController _slotPopupController;
        protected GameComponent _jackpotHolder;
        protected bool _isStoppedByUser;
        protected bool _isFreeSpins;
        protected int _freeSpinsModeId = NoFreeSpinsModeId;
        protected int _jackpotIconsWinAnimationTime = Constants.WinningJackpotCountingTime + Constants.JackpotAnimationAdditionalDuration;
        private GameComponent _jackpotDarkness;
        private ActionActivator _actionActivator;

        protected BaseJackpotPanelComponent(IBaseJackpotPanelHelper helper)
        {
            _helper = helper;
            _jackpotItems = Enumerable.Range(0, helper.JackpotsCount)
                .Select(index => new Slot134JackpotItem { StateId = helper.JackpotProgressiveStateStartId + index })
                .ToArray();
        }

        /// <summary>The panel "jackpot" holds each jackpot as "jackpot_ID" (its counter's text in it), its win as "jackpot_ID_win" and its dimming as "jackpot_ID_darkness".</summary>
        public override void OnGameSceneLoaded(GameComponent scene)
        {
            base.OnGameSceneLoaded(scene);
            _jackpotHolder = scene.FindById<GameComponent>(JackpotHolder);
            _jackpotDarkness = scene.FindById<GameComponent>(Constants.JackpotDarknessHolder);
            if (_jackpotHolder == null)
            {
                return;
            }

            foreach (var item in _jackpotItems)
            {
                var id = "jackpot_" + item.StateId;
                item.Text = _jackpotHolder.FindById<GameComponent>(id)?.FindById<GameComponent>(Constants.TextHolder);
                AddAnimation(item.WinAnimations, id + "_win");
                AddAnimation(item.DimAnimations, id + "_darkness");
            }
        }

        private void AddAnimation(List<GameComponent> animations, string id)
        {
            var animation = _jackpotHolder.FindById<GameComponent>(id);
            if (animation != null)
            {
                animations.Add(animation);
            }
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        /// <summary>Each reel's anticipation sound of the jackpot icon ("anticipationSound_ICON_REEL" in the sounds' scene).</summary>
        protected void Load(int jackpotIconId)
        {
            var columns = MachineEnvironment.SlotParams.SlotColumns;
            _anticipationSounds = new ISoundPlayerWrapper[columns];
            for (var reel = 0; reel < columns; reel++)
            {
                var sound = MachineEnvironment.SoundsScene.FindById<GameComponent>(string.Format(AnticipationSoundPattern, jackpotIconId, reel));
                _anticipationSounds[reel] = ZALVETIA.Machines.Shared.Utils.GetSoundWrapper(sound?.GetChildren().FirstOrDefault() ?? sound);
            }
        }

        public override void Unload(LoadContext context)
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unload(context);
        }

        public override void Initialize()
        {
            base.Initialize();
            _slotPopupController = new SlotPopupController(MachineEnvironment.EventAggregator);
        }

        public override void Deinitialize()
        {
            _actionActivator?.Stop();
            base.Deinitialize();
        }

        /// <summary>A spin's request: which reels can still bring a jackpot, and the counters roll to the answer's values.</summary>
        protected void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            if (current == null || !IsJackpotActive(_freeSpinsModeId))
            {
                return;
            }

            _landingCalculator?.ProcessViewReels(current.ViewReels);
            ParseProgressiveStates(current);
            UpdateJackpots(true);
            StartJackpotPanelAnimations();
        }

        protected virtual bool IsJackpotActive(int freeSpinModeId)
        {
            return _helper.IsJackpotActive(freeSpinModeId);
        }

        protected bool IsReelAnticipated(int reel)
        {
            return _landingCalculator != null && _landingCalculator.IsLandingAllowed(reel);
        }

        public virtual void Handle(BetChanged message)
        {
            UpdateJackpots(false);
            StartJackpotPanelAnimations();
        }

        public void Handle(Start message)
        {
            _freeSpinsModeId = message.FreeSpinModeId;
            OnFreeSpinsStart();
            SwitchPanelVisibility(message.FreeSpinModeId);
            StartJackpotPanelAnimations();
        }

        public void Handle(End message)
        {
            _isFreeSpins = false;
            _freeSpinsModeId = NoFreeSpinsModeId;
            SwitchPanelVisibility(message.FreeSpinModeId);
            UpdateJackpots(false);
            StartJackpotPanelAnimations();
        }

        public void Handle(Accelerate message)
        {
            _anticipatedEntities.Clear();
            _isStoppedByUser = false;
        }

        public void Handle(StopPressed message)
        {
            _isStoppedByUser = true;
        }

        /// <summary>The counters hold their values through the free spins.</summary>
        protected void OnFreeSpinsStart()
        {
            _isFreeSpins = true;
            foreach (var item in _jackpotItems)
            {
                item.PrevValue = item.CurValue;
            }
        }

        /// <summary>
        /// The answer's progressive states: each jackpot's prize pool, and a jackpot whose state carries checkpoints is won
        /// (its win the bet's multiple and prize the checkpoints name); at the game's start it is a past win, not shown.
        /// </summary>
        protected virtual void ParseProgressiveStates(SpinResponse spinResult, bool onStart = false)
        {
            if (!(spinResult?.ProgressiveStates is List<ProgressiveState> progressiveStates))
            {
                return;
            }

            foreach (var state in progressiveStates)
            {
                var index = state.id - _helper.JackpotProgressiveStateStartId;
                if (index < 0 || index >= _jackpotItems.Length)
                {
                    continue;
                }

                var item = _jackpotItems[index];
                item.IsAfterWin = item.IsWin;
                item.IsWin = false;
                item.PrizePool = state.coinsPrizePool;
                if (state.checkpoints == null)
                {
                    continue;
                }

                item.IsWin = !onStart;
                var totalPrize = 0d;
                var totalMultiplier = 1d;
                foreach (var checkpoint in state.checkpoints)
                {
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

                item.Multiplier = totalMultiplier;
                item.WinAmount = (long)Math.Round((double)spinResult.Bet.Value * spinResult.LinesCount * totalMultiplier + totalPrize);
                item.DoubloonCount = spinResult.ViewReels.SelectMany(reel => reel).Count(_helper.IsJackpotIcon);
            }
        }

        /// <summary>
        /// Each counter's value: the bet's share and the prize pool (which a win has paid, outside a spin). A spin's rise
        /// rolls at most the counting delta and a small one snaps; otherwise the counter rolls up from the delta (or half
        /// its value) below.
        /// </summary>
        protected virtual void UpdateJackpots(bool onSpin)
        {
            long totalBet = MachineEnvironment.BetManager.TotalFeatureValue;
            foreach (var item in _jackpotItems)
            {
                item.CurValue = (!onSpin && item.IsWin ? 0 : item.PrizePool) + totalBet * item.Multiplier;
                if (onSpin && !item.IsAfterWin)
                {
                    var delta = item.CurValue - item.PrevValue;
                    if (delta < Constants.DoNotCountUntil)
                    {
                        item.PrevValue = item.CurValue;
                    }
                    else if (delta > Constants.CountingDelta)
                    {
                        item.PrevValue = item.CurValue - Constants.CountingDelta;
                    }
                }
                else
                {
                    item.PrevValue = item.CurValue - (item.CurValue > Constants.CountingDelta ? Constants.CountingDelta : item.CurValue / 2);
                }
            }
        }

        /// <summary>The counters roll from their last values to their new ones (or, not counting, show them at once).</summary>
        protected virtual void StartJackpotPanelAnimations(bool doNotCount = false)
        {
            _actionActivator?.Stop();
            if (doNotCount)
            {
                foreach (var item in _jackpotItems)
                {
                    item.PrevValue = item.CurValue;
                    SetText(item, item.CurValue);
                }

                return;
            }

            var animations = new List<AbstractIntervalAction>();
            foreach (var item in _jackpotItems)
            {
                var animation = new InterpolateIntervalAction<double>()
                    .WithParameters(Constants.CountingTime, item.PrevValue, item.CurValue, MathHelper.LinearInterpolation);
                animation.ValueChange += value =>
                {
                    item.PrevValue = value;
                    SetText(item, value);
                };
                item.CountingAnimation = animation;
                animations.Add(animation);
            }

            if (_actionActivator == null)
            {
                _actionActivator = new ActionActivator(MachineEnvironment.Game.FramePulse);
            }

            _actionActivator.Action = new ParallelInterval(animations);
            _actionActivator.Start();
        }

        private static void SetText(Slot134JackpotItem item, double value)
        {
            if (item.Text != null)
            {
                item.Text.GetFormattedTextLine().Text = Math.Round(value).ToCommaSeparatedString();
            }
        }

        protected virtual int GetWinAnimationTime()
        {
            return _jackpotIconsWinAnimationTime;
        }

        /// <summary>
        /// After the spin, a won jackpot: its icons and item show (its counter reaching its value soon) for the win
        /// animation's time, then its popup, and the jackpot's win is reported, the footer showing it with the spin's.
        /// </summary>
        public virtual async void Run(Awaiter<bool> awaiter)
        {
            if (!IsJackpotActive(_freeSpinsModeId))
            {
                return;
            }

            var spinResponse = GameStateMachine.Stop.CurrentResponse;
            StopAnimation(_anticipatedEntities, AnticipationAnimation);
            _anticipatedEntities.Clear();
            var winItem = _jackpotItems.FirstOrDefault(item => item.IsWin);
            if (winItem == null || spinResponse == null)
            {
                return;
            }

            awaiter.AddRef();
            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
            var winEntities = GetJackpotEntities(spinResponse.ViewReels, winItem.StateId);
            StartAnimation(winEntities, WinAnimation);
            HighlightItem(winItem);
            ShowDarkness(true);
            if (winItem.CountingAnimation != null)
            {
                winItem.CountingAnimation.DurationInMilliseconds =
                    (int)Math.Round(winItem.CountingAnimation.ElapsedTime + Constants.WinningJackpotCountingTime);
            }

            try
            {
                await GameTimer.Wait(GetWinAnimationTime(), token: MachineEnvironment.CancellationTokenSource.Token);
                await ShowPopupAsync(winItem);
            }
            catch (OperationCanceledException)
            {
            }

            StopAnimation(winEntities, WinAnimation);
            StopHighlightItems();
            awaiter.Release();
            ShowDarkness(false);
            UpdateJackpots(false);
            StartJackpotPanelAnimations();
            // (The spin's win was told as its reels stopped: the slot is told the jackpot, the footer shows both.)
            MachineEnvironment.EventAggregator.SendMessage(new Win(winItem.WinAmount, 0));
            MachineEnvironment.Footer?.SetWin(winItem.WinAmount + spinResponse.WinAmount);
            if (!spinResponse.IsScatter && !spinResponse.IsBonus)
            {
                MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
            }
        }

        protected void HighlightItem(Slot134JackpotItem item)
        {
            item.WinAnimations.ForEach(animation => animation.PostStateMachineEvent("default"));
            item.WinAnimations.ForEach(animation => animation.PostStateMachineEvent("show"));
        }

        /// <summary>Every item's win and dimming go back to their default.</summary>
        protected void StopHighlightItems()
        {
            foreach (var item in _jackpotItems)
            {
                item.WinAnimations.ForEach(animation => animation.PostStateMachineEvent("default"));
                item.DimAnimations.ForEach(animation => animation.PostStateMachineEvent("default"));
            }
        }

        /// <summary>Every item shows dimmed (the jackpots are not played for).</summary>
        protected void DimItems()
        {
            foreach (var item in _jackpotItems)
            {
                item.DimAnimations.ForEach(animation => animation.PostStateMachineEvent("show"));
            }
        }

        protected void ShowDarkness(bool visible)
        {
            _jackpotDarkness?.PostStateMachineEvent(visible ? "fs" : "empty");
        }

        protected abstract IList<JackpotEntity> GetJackpotEntities(List<List<int>> viewReels, int jackpotId);

        protected abstract void StartAnimation(IList<JackpotEntity> entities, string animation);

        protected abstract void StopAnimation(IList<JackpotEntity> entities, string animation);

        /// <summary>How the panel shows as free spins of the mode start or end (_isFreeSpins tells which).</summary>
        protected abstract void SwitchPanelVisibility(int freeSpinsModeId);

        protected abstract Task ShowPopupAsync(Slot134JackpotItem item);
    }
}
