/*
 * Manages a row of progressive chests, one Slot163Chest per configured id. Each chest is paired by
 * position with a denomination from the start-game response, and _currentChest indexes the one in
 * force. Bet changes and the upgrade button move that index, leave only that chest active, refresh
 * the max prize text and set the upgrade button state. Each run of the component pushes the
 * current response into every chest with sound. A completed progressive bonus or a new start game
 * first resets the chests and then updates them silently.
 */
using ZALVETIA.Machines.Slot.Common.Denomination;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
using ZALVETIA.Machines.Slot.SlotCommon.Slot163;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using System.Linq;
using Slots.Common;
using Evtero.Utils;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ProgressiveCheckpoint = Slots.Common.API.Model.Machine.ProgressiveCheckpoint;

namespace ZALVETIA.Machines.Slot.Slot.Slot163.ProgressiveChest
{
    internal class Slot163ProgressiveChestComponent : ListenerSlotComponent,
        IListener<Events.BetEvents.BetChanged>,
        IListener<ProgressiveBonusCompleted>,
        IListener<Slot163Events.StartGameReceived>,
        IListener<Slot163Events.BookPageChanged>,
        IListener<Slot163Events.KeyLandingEnded>,
        IListener<Events.SoundEvents.StartFreeSpinsClose>,
        IRunnerComponent
    {
        #region Private vars

        /// <summary>
        /// The array order sets the chest order; that index is also used for denominations and max
        /// prize lookups.
        /// </summary>
        private readonly int[] _progressiveChestIds;

        private readonly Slot163RequestHelperComponent _requestHelper;

        private readonly IDenominationHelper _denominationHelper;

        private readonly List<Slot163Chest> _chests = new List<Slot163Chest>();

        /// <summary>
        /// Throws on an empty chest list, so at least one id must be configured.
        /// </summary>
        private Slot163Chest CurrentChest => _chests[_currentChest];

        private bool IsLastChest => _currentChest == _chests.Count - 1;

        private Evtero.Components.GameComponent _upgradeButton;

        private Evtero.Components.GameComponent _upgradeAnimation;

        private Evtero.Components.GameComponent _chestUpdate;

        private Evtero.Components.GameComponent _maxPrizeText;

        private int _currentChest;

        private Managers.GameFeatureManager _betManager;

        private ActionActivator _actionActivator;

        #endregion

        #region Initialize

        public Slot163ProgressiveChestComponent(int[] progressiveChestIds,
            Slot163RequestHelperComponent requestHelper,
            IDenominationHelper denominationHelper)
        {
            _progressiveChestIds = progressiveChestIds;
            _requestHelper = requestHelper;
            _denominationHelper = denominationHelper;
        }

        public override void Initialize()
        {
            base.Initialize();
            _betManager = MachineEnvironment.BetManager;
            // Requires MachineEnvironment to be a ReelsEngine GameEnvironment to reach its frame
            // pulse.
            _actionActivator = new ActionActivator(((ReelsEngine.BaseGame.GameEnvironment) MachineEnvironment).Game.FramePulse);
            _upgradeButton = MachineEnvironment.SlotScene.FindById("btn_upgrade");
            _upgradeButton.SubscribeOnClicked(OnUpgradeButtonClicked);
            _upgradeAnimation = MachineEnvironment.SlotScene.FindById("chest_upgrade");
            _chestUpdate = MachineEnvironment.SlotScene.FindById("key_update");
            _maxPrizeText = MachineEnvironment.SlotScene.FindById("gem_chest_txt");
            var chestHolder = MachineEnvironment.SlotScene.FindById("progressive_chest");
            var startGameResponse = MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse;
            var states = startGameResponse.ProgressiveStates.Cast<ProgressiveState>().ToList();
            var denominations = startGameResponse.GetDenominationFeature();
            // Requires a state for each id and a denomination at the same index as the id; the
            // state is passed to the chest constructor as is.
            for (var i = 0; i < _progressiveChestIds.Length; i++)
            {
                var chestId = _progressiveChestIds[i];
                var state = states.FirstOrDefault(x => x.id == chestId);
                var chest = CreateChest(chestHolder, MachineEnvironment.SoundsScene, state, chestId, denominations[i]);
                chest.InitChest(startGameResponse);
                // If several chests report active, the last one wins. The bet is only forced when
                // no free spins are pending, so a resumed free-spin round keeps its bet.
                if (chest.IsActive)
                {
                    _currentChest = i;
                    if (startGameResponse.FreeSpins.Count == 0)
                    {
                        SetBet(chest.BetId);
                    }
                }
                _chests.Add(chest);
            }
            SetMaxChestPrize(_requestHelper.GetMaxChestPrize(startGameResponse, _currentChest));
            // Pending free spins dim the chest and disable the upgrade button.
            UpdateUpgradeButtonState(startGameResponse.FreeSpins.Count > 0);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.EndFreeSpinToIdle.Triggered += OnFreeSpinsEnded;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.EndFreeSpinToIdle.Triggered -= OnFreeSpinsEnded;
            }
            base.Unsubscribe();
        }

        private Slot163Chest CreateChest(Evtero.Components.GameComponent chestHolder,
            Evtero.Components.GameComponent soundScene,
            ProgressiveState state,
            int progressiveId,
            int betId)
        {
            return new Slot163Chest(chestHolder, soundScene, state, _betManager, _denominationHelper, progressiveId, betId);
        }

        private void SetMaxChestPrize(int prize)
        {
            _maxPrizeText.GetFormattedTextLine().Text = prize.ToCommaSeparatedString();
        }

        #endregion

        #region Event Handlers

        private void OnFreeSpinsEnded(Event e)
        {
            UpdateUpgradeButtonState(false);
        }

        #endregion

        #region IListener

        /// <summary>
        /// Picks the highest chest whose bet the new total bet reaches. With chest bets [1,5,20], a
        /// total of 7 picks index 1 and 0.5 falls back to 0.
        /// </summary>
        public void Handle(Events.BetEvents.BetChanged message)
        {
            var currentChest = 0;
            var totalBet = message.Count;
            for (var i = _chests.Count - 1; i >= 0; i--)
            {
                if (totalBet >= _chests[i].Bet)
                {
                    currentChest = i;
                    break;
                }
            }
            // An unchanged chest returns early. This also ends the loop when SetBet from the
            // upgrade click sends BetChanged back here.
            if (currentChest == _currentChest)
            {
                return;
            }
            _currentChest = currentChest;
            _chests.ForEach(x => x.IsActive = false);
            _chests[currentChest].IsActive = true;
            _actionActivator.Action = _upgradeAnimation.GetAnimation("show");
            _actionActivator.Start();
            // Free spins are read from the Stop state's current response, not from the message.
            UpdateUpgradeButtonState(GameStateMachine.Stop.CurrentResponse.FreeSpins.Count > 0);

            var maxPrize = _requestHelper.GetMaxChestPrize(currentChest);
            SetMaxChestPrize(maxPrize);
        }

        public void Handle(ProgressiveBonusCompleted message)
        {
            var response = SpinResponseProvider.ToInternalSpinRespone(message.StartGame.lastSpinResult);
            // Reset must come before the update so progress is reapplied from step 0; both skip
            // inactive chests.
            _chests.ForEach(x => x.ResetChest());
            _chests.ForEach(x => x.UpdateProgress(response, false));
            SetMaxChestPrize(_requestHelper.GetMaxChestPrize(response, _currentChest));
        }

        public void Handle(Slot163Events.StartGameReceived message)
        {
            var response = message.StartGame.SpinResponse;
            _chests.ForEach(x => x.ResetChest());
            _chests.ForEach(x => x.UpdateProgress(response, false));
            SetMaxChestPrize(_requestHelper.GetMaxChestPrize(response, _currentChest));
        }

        public void Handle(Slot163Events.BookPageChanged message)
        {
            var maxBonusPrizes = message.Page.maxBonusPrizes;
            // Pages with fewer prizes than the chest index leave the text unchanged.
            if (_currentChest < maxBonusPrizes.Count)
            {
                SetMaxChestPrize(maxBonusPrizes[_currentChest]);
            }
        }

        public void Handle(Slot163Events.KeyLandingEnded message)
        {
            // Posts hide before show so the key update element enters its show state from hidden.
            _chestUpdate.PostStateMachineEvent("hide");
            _chestUpdate.PostStateMachineEvent("show");
            CurrentChest.ShowUpdate();
        }

        public void Handle(Events.SoundEvents.StartFreeSpinsClose message)
        {
            UpdateUpgradeButtonState(true);
        }

        private void UpdateUpgradeButtonState(bool isFreeSpins = false)
        {
            CurrentChest.EnableChest(!isFreeSpins);
            // Hidden on the last chest, since there is nothing to upgrade to; disabled during free
            // spins; otherwise up.
            _upgradeButton.PostStateMachineEvent(IsLastChest ? "hide" : isFreeSpins ? "dis" : "up");
        }

        private void OnUpgradeButtonClicked()
        {
            // Clamped, so a click on the last chest keeps it and replays the upgrade.
            _currentChest++;
            if (_currentChest >= _chests.Count)
            {
                _currentChest = _chests.Count - 1;
            }
            _chests.ForEach(x => x.IsActive = false);
            CurrentChest.IsActive = true;
            CurrentChest.ShowUpgrade();
            _actionActivator.Action = _upgradeAnimation.GetAnimation("show");
            _actionActivator.Start();
            // SetBet sends BetChanged, which this component also handles; that handler then finds
            // the same chest and returns early.
            SetBet(CurrentChest.BetId);
            UpdateUpgradeButtonState();

            var maxPrize = _requestHelper.GetMaxChestPrize(_currentChest);
            SetMaxChestPrize(maxPrize);
        }

        private void SetBet(int betId)
        {
            _betManager.SetFeatureId(betId);
            // Other listeners learn of the bet through the same event a manual bet change uses.
            MachineEnvironment.EventAggregator.SendMessage
            (
                new Events.BetEvents.BetChanged(_betManager.FeatureValue, _betManager.TotalFeatureValue)
            );
        }
        #endregion

        #region IRunnerComponent

        public void Run(Awaiter<bool> awaiter)
        {
            // Every chest gets the current response with sound, and inactive chests ignore it; the
            // awaiter is not used.
            _chests.ForEach(x => x.UpdateProgress(CurrentResponse, true));
        }

        #endregion
    }
}
