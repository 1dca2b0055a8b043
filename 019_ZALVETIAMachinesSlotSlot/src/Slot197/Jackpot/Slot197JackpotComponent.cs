/*
 * Keeps the jackpot panel values in step with spin responses and presents jackpot wins from two
 * sources: jackpot prizes in the wheel feature result, and jackpots won inside the mystery
 * minigame, which arrive through the awaiter's JackpotWon event. On game init and on every
 * request, progressive states are parsed and the panel labels are refreshed. Run waits for the
 * mystery game's completion task and then plays each won non-mystery jackpot prize in turn. Every
 * win goes through InstantJackpotWinAsync, which highlights the item, waits, shows the popup, then
 * restores the panel and sends a Win message. Reel icon animations are no-ops here, and panel
 * "animation" only rewrites label text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Slot.Slot.Slot134.Jackpot;
using ZALVETIA.Machines.Slot.Slot.Slot197.Minigame;
using Evtero;
using Evtero.Content;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Jackpot
{
    internal class Slot197JackpotComponent : BaseJackpotPanelComponent
    {
        /// <summary>
        /// Serves two roles: it raises JackpotWon during the mystery game, and it provides the
        /// completion task that Run waits on.
        /// </summary>
        private readonly IAutoPlayGameAwaiter _awaiter;
        private readonly IPrizeStateHelper _prizeHelper;

        public Slot197JackpotComponent(IBaseJackpotPanelHelper helper, IAutoPlayGameAwaiter awaiter,
            IPrizeStateHelper prizeHelper) : base(helper)
        {
            _awaiter = awaiter;
            _prizeHelper = prizeHelper;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += InitGameOnParamedEntered;
            GameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
            _awaiter.JackpotWon += OnJackpotWonAsync;
        }
        public override void Unsubscribe()
        {
            // The null checks let Unsubscribe run even when the dependencies or state machine were
            // never set, and handlers are removed in reverse order of Subscribe.
            if (_awaiter != null)
                _awaiter.JackpotWon -= OnJackpotWonAsync;
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
                GameStateMachine.InitGame.ParamedEntered -= InitGameOnParamedEntered;
            }
            base.Unsubscribe();
        }

        private void InitGameOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // Sets the highlight delay, in milliseconds, that InstantJackpotWinAsync waits before
            // opening the popup; it is set only on init, so it must run before any win is shown.
            _jackpotIconsWinAnimationTime = 3000;
            ParseProgressiveStates(current, true);
            UpdateJackpots(false);
            // A restored state that is already in free spins or respins switches the panel into
            // that mode straight away.
            if (current.FreeSpins.Count > 0 || current.ReSpinCount > 0)
                OnFreeSpinsStart();
            StartJackpotPanelAnimations();
        }

        private void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            ParseProgressiveStates(current, false);
            UpdateJackpots(true);
            StartJackpotPanelAnimations();
        }

        /// <summary>
        /// Jackpots count as active in every free spins mode.
        /// </summary>
        protected override bool IsJackpotActive(int freeSpinModeId) => true;

        public override async void Run(Awaiter<bool> awaiter)
        {
            // The runner is held from the start and released once any direct jackpot prizes have
            // played.
            awaiter.AddRef();
            // When the mystery game has run, this resumes only after all its prizes, including
            // jackpots presented through JackpotWon, are done, so direct jackpot popups never
            // overlap them.
            await _awaiter.WaitForGameFinishAsync();
            var prizes = GetJackpotPrizes();
            if (prizes.IsNullOrEmpty())
            {
                awaiter.Release();
                return;
            }
            foreach (var prize in prizes)
            {
                // Prizes are awaited one by one, so each popup closes before the next jackpot
                // starts.
                var jackpotId = _prizeHelper.GetJackpotIdByValue(prize.Value);
                await InstantJackpotWinAsync(jackpotId);
            }
            awaiter.Release();
        }

        /// <summary>
        /// Returning the Task lets the mystery game await the whole win presentation before
        /// revealing its next prize.
        /// </summary>
        private Task OnJackpotWonAsync(int jackpotId) => InstantJackpotWinAsync(jackpotId);

        private async Task InstantJackpotWinAsync(int jackpotId)
        {
            StartJackpotPanelAnimations(true);
            // Single throws if no panel item, or more than one, has this StateId.
            var winItem = _jackpotItems.Single(x => x.StateId == jackpotId);
            // The cast truncates toward zero, so a CurValue of 1234.9 gives a WinAmount of 1234,
            // the same amount the popup gets from Math.Floor.
            winItem.WinAmount = (long) winItem.CurValue;
            winItem.IsWin = true;
            MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
            StopHighlightItems();
            HighlightItem(winItem);
            ShowDarkness(true);
            try
            {
                await GameTimer.Wait(_jackpotIconsWinAnimationTime, null,
                    MachineEnvironment.CancellationTokenSource.Token);
                await ShowPopupAsync(winItem);
            }
            catch (OperationCanceledException) { }
            StopHighlightItems();
            ShowDarkness(false);
            UpdateJackpots(false);
            StartJackpotPanelAnimations();
            MachineEnvironment.EventAggregator.SendMessage(new Win(winItem.WinAmount, 0));
            MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
        }

        /// <summary>
        /// The doNotCount flag is ignored; each label just shows the item's current value in
        /// shortened form.
        /// </summary>
        protected override void StartJackpotPanelAnimations(bool doNotCount = false)
        {
            foreach (var item in _jackpotItems)
            {
                item.Text.GetFormattedTextLine().Text = item.CurValue.ToShortenedStringEx();
            }
        }

        /// <summary>
        /// This game has no jackpot icons on reels, so there are no entities to animate and the
        /// animation hooks do nothing.
        /// </summary>
        protected override IList<JackpotEntity> GetJackpotEntities(List<List<int>> viewReels, int jackpotId) => new List<JackpotEntity>();
        protected override void StartAnimation(IList<JackpotEntity> entities, string animation) {}
        protected override void StopAnimation(IList<JackpotEntity> entities, string animation) {}
        protected override void SwitchPanelVisibility(int freeSpinsModeId) {}

        protected override async Task ShowPopupAsync(Slot134JackpotItem item)
        {
            // When cancelled, no popup is created and PrizePopupClosed is not sent.
            if (MachineEnvironment.CancellationTokenSource.IsCancellationRequested)
                return;
            using (var popup = new Slot197JackpotPopup(MachineEnvironment))
            {
                var amount = (long)Math.Floor(item.CurValue);
                // The popup state is derived from the item's id; for example StateId 2 gives
                // "jackpot_2".
                popup.InitPopup(amount, "jackpot_" + item.StateId);
                await _slotPopupController.ShowAsync(popup);
            }
            MachineEnvironment.EventAggregator.SendMessage<Slot197Events.PrizePopupClosed>();
        }

        private IList<WheelPrize> GetJackpotPrizes()
        {
            // Falls back to the restart response when no current response exists, for example
            // right after the game loads.
            var prizes = (CurrentResponse ?? MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse).GetWheelFeature();
            // Mystery prizes are left out because the mystery minigame presents those itself.
            var result = prizes.Where(x => x.Won && !x.Mystery && x.Type == PrizeType.Jackpot).ToList();
            return result;
        }
    }
}
