/*
 * Maps the current bet onto numbered denomination tiers and runs the jackpot upgrade button.
 * Initialize builds one tier per denomination id from the start response. Every bet change then
 * re-evaluates whether the bet sits in the top tier and sends ChangeDenominationEvent with the
 * tier's number. Clicking the upgrade button asks, by name, for a bet change. When the matching
 * BetChangeResponseEvent confirms it, the bet is raised to the next tier's minimum. A BetChanged
 * message is then sent, which this component also handles. Auto-spin, popup and spin-stop messages
 * only toggle whether the button can be touched.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Slot.Slot213.Events;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using System;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Components
{
    internal class Slot213DenominationComponent : ListenerSlotComponent,
        IListener<BetChanged>,
        IListener<End>,
        IListener<Start>,
        IListener<Accelerate>,
        IListener<Stop>,
        IListener<PopupIsOpened>,
        IListener<PopupIsClosed>,
        IListener<BetChangeResponseEvent>
    {
        /// <summary>
        /// Sent as the target of bet-change requests and compared on responses, so responses meant
        /// for other requesters are ignored.
        /// </summary>
        private string TargetMessageName => nameof(Slot213DenominationComponent);

        private GameFeatureManager _betManager;
        private AbstractNode _jackpotPanel;
        private AbstractNode _jackpotButton;
        private ButtonNode _upgradeBetButton;
        private bool _isAutoSpins;
        private bool _isButtonActive;
        private readonly Slot213DenominationModel _denominationModel;

        public Slot213DenominationComponent()
        {
            _denominationModel = new Slot213DenominationModel();
        }

        public override void Initialize()
        {
            base.Initialize();

            _betManager = MachineEnvironment.BetManager;
            var denominations = StartGameResponse.GetDenominationFeature();
            var maxBetIndex = denominations.Count - 1;

            // Each tier except the last runs from its own bet value up to one below the next
            // tier's bet value, and its State is numbered from 1. For example, bet values 10, 50
            // and 200 give tiers 10–49 (State 1) and 50–199 (State 2), and then the last tier
            // below.
            for (var i = 0; i < maxBetIndex; i++)
            {
                var minValue = _betManager.GetBetValue(denominations[i]);
                var maxValue = _betManager.GetBetValue(denominations[i + 1]) - 1;
                var denomination = i + 1;

                var betItem = new Slot213BetDenominationModel()
                {
                    MinValue = minValue,
                    MaxValue = maxValue,
                    State = denomination,
                    Id = denominations[i]
                };
                _denominationModel.AddBet(betItem);
            }

            // The top tier starts at the last denomination's bet value and ends at the per-line
            // maximum, MaxFeatureValue / LinesCount. With a single denomination, the loop above
            // adds nothing and this is the only tier.
            var lastBetItem = new Slot213BetDenominationModel
            {
                MinValue = _betManager.GetBetValue(denominations[maxBetIndex]),
                MaxValue = _betManager.MaxFeatureValue / _betManager.LinesCount,
                State = maxBetIndex + 1,
                Id = denominations[maxBetIndex]
            };
            _denominationModel.AddBet(lastBetItem);

            _jackpotPanel = MachineEnvironment.SlotScene.FindById<AbstractNode>("jackpot_grand");
            _jackpotButton = MachineEnvironment.SlotScene.FindById<AbstractNode>("btn_jackpot");
            _upgradeBetButton = MachineEnvironment.SlotScene.FindById<ButtonNode>("btn_jp_tap");
            _upgradeBetButton.Clicked += UpgradeButtonClicked;

            UpdateDenomination();

            // A true result means the bet is already in the top tier, or in no tier at all.
            var isButtonEnabled = IsMaxJackpot(_betManager.FeatureValue);
            SetUpgradeButtonActiveState(isButtonEnabled);
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += OnRestoreGame;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnRestoreGame;
            }

            base.Unsubscribe();
        }


        public override void Deinitialize()
        {
            _upgradeBetButton.UnsubscribeOnClicked(UpgradeButtonClicked);
            base.Deinitialize();
        }

        private void UpgradeButtonClicked()
        {
            // Upgrade clicks are ignored while respins or free spins remain.
            if (CurrentResponse.ReSpinCount > 0 || CurrentResponse.FreeSpins.Count > 0)
            {
                return;
            }

            bool isButtonEnabled = IsMaxJackpot(_betManager.FeatureValue);
            SetUpgradeButtonActiveState(isButtonEnabled);
            // At the top tier the click only refreshes the panel and button states; there is no
            // higher tier to request.
            if (isButtonEnabled)
                return;

            // Slot213ChangeBetPopupComponent answers this request, and the answer comes back
            // through Handle(BetChangeResponseEvent).
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChangeRequestEvent(TargetMessageName));
        }

        public void UpdateDenomination()
        {
            var denomination = GetCurrentDenomination();
            MachineEnvironment.EventAggregator.SendMessage(new ChangeDenominationEvent(denomination));
        }

        private int GetCurrentDenomination()
        {
            var value = _betManager.FeatureValue;
            // The lookup result is not checked. SetCurrentDenominationByValue also records the
            // tier in the model, so a later TryIncrease steps from it.
            _denominationModel.TryGetBetDenominationModel(value, out var denominationModel);
            _denominationModel.SetCurrentDenominationByValue(value);
            return denominationModel.State;
        }

        private void SetUpgradeButtonActiveState(bool isButtonEnabled)
        {
            // If the button is already in its top-tier state, a repeated true leaves the scene
            // states alone.
            if (_isButtonActive && isButtonEnabled)
            {
                return;
            }
            var jackpotState = "default";
            var buttonState = "default";

            // A true argument outside auto-spins puts the panel into "unlock" and the jackpot
            // button into "locked", and makes the tap button untouchable. Any other case posts
            // "default" and "unlock" and makes the button touchable again.
            if (isButtonEnabled && !_isAutoSpins)
            {
                jackpotState = "locked";
                buttonState = "unlock";
                _isButtonActive = true;
                EnableUpgradeButton(false);
            }
            else
            {
                jackpotState = "unlock";
                buttonState = "default";
                _isButtonActive = false;
                EnableUpgradeButton(true);
            }

            _jackpotPanel.PostStateMachineEvent(buttonState);
            _jackpotButton.PostStateMachineEvent(jackpotState);
        }

        private void EnableUpgradeButton(bool isEnable)
        {
            _upgradeBetButton.SetIsTouchable(isEnable);
        }

        private void OnRestoreGame(SpinResponse current, SpinResponse previous)
        {
            // Unsubscribes itself, so the restore check runs only for the first InitGame entry.
            GameStateMachine.InitGame.ParamedEntered -= OnRestoreGame;
            if (_denominationModel.MaxBetDenominationModel == null)
            {
                return;
            }
            var currentDenominationTotalBetValue = _betManager.FeatureValue;
            var isEnabled = IsMaxJackpot(currentDenominationTotalBetValue);
            SetUpgradeButtonActiveState(isEnabled);
        }

        private bool IsMaxJackpot(double currentBetValue)
        {
            // Returns true when no tier holds the value, or when the top tier's MinValue is below
            // the found tier's MaxValue. If bet values rise with the tiers built in Initialize,
            // only the top tier passes. With the example tiers, a bet of 60 finds 50–199, and 200
            // < 199 fails. A bet of 250 finds the top tier, whose MaxValue is the per-line
            // maximum.
            var updateHasLargestId = !_denominationModel.TryGetBetDenominationModel(currentBetValue, out var modelWithCurrentValue) ||
                (_denominationModel.MaxBetDenominationModel.MinValue < modelWithCurrentValue.MaxValue);

            return updateHasLargestId;
        }

        public void Handle(BetChangeResponseEvent message)
        {
            if (!message.UserChangedBet || message.TargetName != TargetMessageName)
            {
                return;
            }

            // Moves the model's current tier up one. If it is already the top tier, nothing
            // changes.
            var wasNextObilable = _denominationModel.TryIncrease();
            if (!wasNextObilable)
            {
                return;
            }
            var nextBetMinValue = _denominationModel.Current.MinValue;
            var nextDenominationModelWasObtained = _denominationModel.TryGetBetDenominationModel(nextBetMinValue, out var nextDenominationModel);
            if (!nextDenominationModelWasObtained)
            {
                return;
            }

            // The new bet is the next tier's minimum, truncated to int. The BetChanged message
            // then comes back to Handle(BetChanged) here, which refreshes the button and the
            // denomination.
            _betManager.SetFeatureValue((int)nextDenominationModel.MinValue);
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_betManager.FeatureValue, _betManager.TotalFeatureValue));
        }

        public void Handle(BetChanged message)
        {
            var isUpgradeButtonActive = IsMaxJackpot(_betManager.FeatureValue);
            SetUpgradeButtonActiveState(isUpgradeButtonActive);
            // The ChangeDenominationEvent sent here is what Slot213JackpotComponent uses to pick
            // its multiplier.
            UpdateDenomination();
        }

        public void Handle(End message)
        {
            _isAutoSpins = false;
            EnableUpgradeButton(true);
        }

        public void Handle(Accelerate message)
        {
            EnableUpgradeButton(false);
        }

        public void Handle(PopupIsOpened message)
        {
            EnableUpgradeButton(false);
        }

        public void Handle(PopupIsClosed message)
        {
            EnableUpgradeButton(true);
        }

        public void Handle(Stop message)
        {
            EnableUpgradeButton(true);
        }

        public void Handle(Start message)
        {
            // While this flag is set, SetUpgradeButtonActiveState takes its else branch even at
            // the top tier. End clears the flag.
            _isAutoSpins = true;
            EnableUpgradeButton(false);
        }
    }
}
