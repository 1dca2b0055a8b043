/*
 * Tracks how many domino denomination levels the current bet reaches and shows that on the scene.
 * Bet ids from the start-game response become a sorted list of bet values. The level is the count
 * of those values at or below the total bet, so it runs from 0 to that count. Bet changes, the
 * upgrade button and the first init-game entry all lead into SetDenominationState, which drives
 * the golden-domino indicator, a delayed counter animation and the button. Auto-spin,
 * acceleration, stop and popup messages only switch the button between its "up" and "disable"
 * states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Common.Denomination;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.AutoSpinEvents;
using ZALVETIA.Machines.Slot.Events.BetEvents;
using ZALVETIA.Machines.Slot.Events.ReelsEvents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;
using ZALVETIA.Machines.Managers;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Widgets;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    internal class DominoDenominationComponent : ListenerSlotComponent,
        IListener<BetChanged>,
        IListener<End>,
        IListener<Start>,
        IListener<Accelerate>,
        IListener<Stop>,
        IListener<PopupIsOpened>,
        IListener<PopupIsClosed>
    {
        private readonly IDenominationHelper _denominationHelper;
        private const string GoldenDominoIndicatorActiveState = "active";
        private const string GoldenDominoIndicatorInactiveState = "deactive";
        /// <summary>
        /// Length of the empty interval between restarting the counter animation and writing the
        /// new number.
        /// </summary>
        private const int UpdateDominosCountAnimDelay = 150;

        private GameFeatureManager _betManager;
        private SceneObject _goldenDominoIndicator;
        private SceneObject _dominoCounter;

        private ActionActivator _updateDominosCountActivator;
        private Button _upgradeButton;
        private BitmapTextSceneObject _dominoItemsCount;
        /// <summary>
        /// Ascending after Initialize; entry i is the bet for level i + 1.
        /// </summary>
        private List<double> _betValues = new List<double>();
        /// <summary>
        /// Current level, from 0 to the count of bet values, or the helper's undefined value before
        /// it is resolved.
        /// </summary>
        private int _lastDenomination;
        private IList<int> _betIds;
        private bool _isMaxDenomination;
        private bool _isAutoSpins;
        /// <summary>
        /// Starts at 0, so a first request to show 0 writes nothing.
        /// </summary>
        private int _currentDominosCount;

        public DominoDenominationComponent(IDenominationHelper denominationHelper)
        {
            _denominationHelper = denominationHelper;
            _lastDenomination = _denominationHelper.UndefinedDenomination;
        }

        public override void Initialize()
        {
            base.Initialize();
            _betManager = MachineEnvironment.BetManager;
            _betIds = MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse.GetDenominationFeature();
            foreach (int betId in _betIds)
            {
                _betValues.Add(_betManager.GetBetValue(betId));
            }

            // Sorting makes the levels ascend whatever order the ids arrive in;
            // GetDominoItemsCount relies on this.
            _betValues.Sort();
            _goldenDominoIndicator = MachineEnvironment.SlotScene.FindById<SceneObject>("gold_domino");
            _upgradeButton = MachineEnvironment.SlotScene.FindById<Button>("btn_upgrade");
            _upgradeButton.Clicked += UpgradeButtonClicked;
            // The count text is the first bitmap text inside domino_count; LINQ First throws if
            // there is none.
            _dominoItemsCount = MachineEnvironment.SlotScene.FindById<SceneObject>("domino_count").FindByType<BitmapTextSceneObject>().First();
            _dominoCounter = MachineEnvironment.SlotScene.FindById<SceneObject>("domino_counter");

            // The saved level is resolved once, when the init-game state is entered.
            GameStateMachine.InitGame.ParamedEntering += InitGameOnParamedEntering;
            _updateDominosCountActivator = new ActionActivator(MachineEnvironment.Game.FramePulse);
        }

        public override void Deinitialize()
        {
            // Stopping the activator drops a pending delayed text write, so it cannot run after
            // teardown.
            _updateDominosCountActivator.Stop();
            _upgradeButton.Clicked -= UpgradeButtonClicked;
            base.Deinitialize();
        }

        private void UpgradeButtonClicked()
        {
            // At the top level there is no higher bet to pick, so the click does nothing.
            if (_lastDenomination == _betValues.Count)
            {
                return;
            }

            _lastDenomination++;

            // Level n uses the nth smallest bet: with values 10, 20 and 50, going from level 2 to
            // 3 sets 50. The cast to int drops any fraction.
            double betValue = _betValues[_lastDenomination - 1];
            _betManager.SetFeatureValue((int)betValue);
            // Other listeners learn of the new bet through this message; the display state is also
            // set directly on the next line.
            MachineEnvironment.EventAggregator.SendMessageAsync(new BetChanged(_betManager.FeatureValue, _betManager.TotalFeatureValue, false));
            SetDenominationState(_lastDenomination);
        }

        private void InitGameOnParamedEntering(SpinResponse current, SpinResponse previous)
        {
            // Unsubscribing first makes this a one-time handler.
            GameStateMachine.InitGame.ParamedEntering -= InitGameOnParamedEntering;
            _lastDenomination = _denominationHelper.GetLastDenomination(MachineEnvironment.ResponseWrapper.REStartGameResponse.SpinResponse);
            // Only when no level was saved is it derived from the current feature value; a saved
            // level leaves the display untouched here.
            if (_lastDenomination == _denominationHelper.UndefinedDenomination)
            {
                int itemsCount = GetDominoItemsCount(_betManager.FeatureValue);
                SetDenominationState(itemsCount);
            }
        }

        public void Handle(BetChanged e)
        {
            // GetDominoItemsCount also stores the result as the current level, so a bet changed
            // elsewhere moves the upgrade step too.
            int itemsCount = GetDominoItemsCount(e.Count);
            SetDenominationState(itemsCount);
        }

        public void Handle(End message)
        {
            _isAutoSpins = false;
            EnableUpgradeButton(true);
        }

        public void Handle(Start message)
        {
            // The auto-spin flag keeps the button disabled through later enable requests until End
            // clears it.
            _isAutoSpins = true;
            EnableUpgradeButton(false);
        }

        public void Handle(Accelerate message)
        {
            EnableUpgradeButton(false);
        }

        public void Handle(Stop message)
        {
            EnableUpgradeButton(true);
        }

        public void Handle(PopupIsOpened message)
        {
            EnableUpgradeButton(false);
        }

        public void Handle(PopupIsClosed message)
        {
            EnableUpgradeButton(true);
        }

        private void EnableUpgradeButton(bool enable)
        {
            // The button shows "up" only when enabling is requested, the top level is not reached
            // and no auto-spin is running.
            string state = enable && !_isMaxDenomination && !_isAutoSpins ? "up" : "disable";
            _upgradeButton.PostStateMachineEvent(state);
        }

        private void SetDenominationState(int itemsCount)
        {
            // Reaching the last bet value means the maximum level.
            if (itemsCount == _betValues.Count)
            {
                if (_isMaxDenomination)
                {
                    // Already at maximum: returning avoids restarting the indicator and the
                    // counter animation on a repeated bet change.
                    return;
                }

                _isMaxDenomination = true;
                _goldenDominoIndicator.PostStateMachineEvent(GoldenDominoIndicatorActiveState);
                // At maximum the golden domino stands for the last level, so the counter shows one
                // less; with three bet values it shows 2.
                UpdateDominoesCountText(itemsCount - 1);
                EnableUpgradeButton(false);
            }
            else
            {
                // Below the maximum the counter shows the level itself, for example 0 when the bet
                // is under the smallest value.
                _isMaxDenomination = false;
                _goldenDominoIndicator.PostStateMachineEvent(GoldenDominoIndicatorInactiveState);
                UpdateDominoesCountText(itemsCount);
                EnableUpgradeButton(true);
            }
        }

        private void UpdateDominoesCountText(int count)
        {
            // Compares against the count already shown, which is only written after the delay, so
            // a request made during a running animation replaces that sequence, and one for the
            // count shown stops it.
            if (_currentDominosCount == count)
            {
                _updateDominosCountActivator.Stop();
                return;
            }

            // Sequence: restart the counter animation by posting static and then anim, wait the
            // delay, then write the number and record it.
            List<AbstractIntervalAction> actions = new List<AbstractIntervalAction>();
            actions.Add(new FuncIntervalAction(() =>
            {
                _dominoCounter.PostStateMachineEvent("static");
                _dominoCounter.PostStateMachineEvent("anim");
            }, true));
            actions.Add(new EmptyIntervalAction(UpdateDominosCountAnimDelay));
            actions.Add(new FuncIntervalAction(() =>
            {
                _dominoItemsCount.TextRenderer.Text = count.ToString();
                _currentDominosCount = count;
            }, true));
            _updateDominosCountActivator.Action = new SequenceInterval(actions);
            _updateDominosCountActivator.Start();
        }

        private int GetDominoItemsCount(long totalBet)
        {
            // Starts at the full count and walks down from the highest bet until one is within the
            // total bet. With values 10, 20 and 50, a bet of 25 stops at 20 and gives 2, 50 gives
            // 3, and 5 passes every value and gives 0.
            int itemsCount = _betValues.Count;
            for (int i = _betValues.Count - 1; i >= 0; i--)
            {
                if (totalBet >= _betValues[i])
                {
                    break;
                }

                itemsCount--;
            }

            // The result also becomes the current level that the upgrade button steps from.
            _lastDenomination = itemsCount;
            return itemsCount;
        }
    }
}
