/*
 * Shows a popup with one bet button per supplied bet id and icon payout texts scaled to a bet, and
 * applies the chosen bet to the bet manager. PostInitialize must run after construction: it builds
 * the bet list, labels and click handlers, loads pay tables into icon entries, then either loops a
 * preview cycling through every bet or loops the current bet's animation. A button press stops
 * that loop, refreshes payouts, plays reset then selection animations, sets the bet, raises
 * BetChanged and closes. _actionActivator runs the looping work and _actionLauncher the awaited
 * one-shot sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Utils;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Events.BetEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot125.Popups
{
    [SlotResource("slot/popups/choosebet/scene.object")]
    internal class Slot125BetSelectionPopupV3 : PopupV3Layout<Unit>, ISlot125BetSelectionPopup
    {
        /// <summary>
        /// Payout text targets for one pay-table icon: Prices is indexed first by denomination,
        /// then by text slot, and Text holds one component per slot of the first price row.
        /// </summary>
        private class IconInfo
        {
            public int Id;
            public List<List<int>> Prices;
            public GameComponent[] Text;
        }
        /// <summary>
        /// Per-button state; DenominationId is the button's position in the bet id list and also
        /// selects the row of each icon's Prices.
        /// </summary>
        protected class BetInfo
        {
            public int DenominationId;
            public int BetId;
            public double Bet;
            public double TotalBet;
            public GameComponent Button;
            public GameComponent Text;
            public AbstractIntervalAction IdleAnimation;
            public AbstractIntervalAction SelectionAnimation;
            public AbstractIntervalAction ResetAnimation;
        }

        private const string IconTemplate = "icon{0}";
        private const string IconTextTemplate = "txt{0}";
        private const string ButtonTemplate = "play{0}";
        private const string ButtonAnimationTemplate = "play{0}_video";
        private const string IconPriceTemplate = "{0}";
        private const string BetTemplate = "BET {0}";
        /// <summary>
        /// Pay-table values are multiplied by the bet and divided by this, so a price of 5000 at
        /// bet 2 is shown as 10.
        /// </summary>
        private const double ICON_PRICE_DIVIDER = 1000;

        public GameComponent SceneObject => this;
        /// <summary>
        /// Added to zero-based positions when object ids are built, so position 0 looks up play1,
        /// play1_video and txt1; subclasses can change the offset.
        /// </summary>
        protected virtual int IdCorrection => 1;

        private GameFeatureManager _betManager;
        private IEventAggregator _eventAggregator;

        protected ActionActivator _actionActivator;
        private ActionLauncher _actionLauncher;
        protected readonly List<BetInfo> _bets = new List<BetInfo>();
        private readonly List<IconInfo> _icons = new List<IconInfo>();

        public Slot125BetSelectionPopupV3(ControlNode node) : base(node)
        {

        }

        /// <summary>
        /// Order matters: _betManager must be set before PrepareBets reads bet values, and _bets
        /// must be filled before the texts, subscriptions and animations use it.
        /// </summary>
        public virtual void PostInitialize(
            MachineEnvironment machineEnvironment,
            Dictionary<int, List<List<int>>> payTables,
            IList<int> betIds,
            bool showIdleAnimation)
        {
            _betManager = machineEnvironment.BetManager;
            _eventAggregator = machineEnvironment.EventAggregator;

            _actionActivator = new ActionActivator(machineEnvironment.Game.FramePulse, null);
            _actionLauncher = new ActionLauncher(machineEnvironment.Game.FramePulse);

            PrepareBets(betIds);
            UpdateBetsTexts();
            SubscribeBetsButtons();

            PrepareIcons(payTables);

            // In the preview loop the payouts are refreshed for each bet in turn; otherwise they
            // are set once, for the current bet.
            if (showIdleAnimation)
            {
                StartIdleAnimation();
            }
            else
            {
                FindAndSetCurrentDenomination();
            }
        }

        private void PrepareBets(IList<int> betIds)
        {
            var buttons = FindById<GameComponent>("buttons_plays");

            // Each bet id's position in the list becomes its DenominationId.
            for (var i = 0; i < betIds.Count; i++)
            {
                _bets.Add(GetBetInfo(i, betIds[i], buttons));
            }
        }

        private BetInfo GetBetInfo(int denominationId, int betId, GameComponent holder)
        {
            var bet = _betManager.GetBetValue(betId);
            // TotalBet is the per-line value times LinesCount, so 0.5 over 20 lines gives 10; only
            // TotalBet is shown on the button, while Bet scales the icon payouts.
            var totalBet = bet * _betManager.LinesCount;

            var button = holder.FindById<GameComponent>(string.Format(ButtonTemplate, denominationId + IdCorrection));
            var text = button.FindById<GameComponent>("bet_txt");

            var animationObject = holder.FindById<GameComponent>(string.Format(ButtonAnimationTemplate, denominationId + IdCorrection));
            var idleAnimation = animationObject.GetAnimation("show");
            var selectionAnimation = animationObject.GetAnimation("show_win");
            var resetAnimation = animationObject.GetAnimation("default");

            return new BetInfo
            {
                DenominationId = denominationId,
                BetId = betId,
                Bet = bet,
                TotalBet = totalBet,
                Button = button,
                Text = text,
                IdleAnimation = idleAnimation,
                SelectionAnimation = selectionAnimation,
                ResetAnimation = resetAnimation
            };
        }

        private void UpdateBetsTexts()
        {
            foreach (var bet in _bets)
            {
                // The label is the total bet passed through ToShortenedString(3), with the prefix
                // "BET ".
                var betString = string.Format(BetTemplate, bet.TotalBet.ToShortenedString(3));
                bet.Text.GetFormattedTextLine().Text = betString;
            }
        }

        private void SubscribeBetsButtons()
        {
            foreach (var bet in _bets)
            {
                // Since C# 5 the foreach variable is fresh on each iteration, so each closure
                // captures its own BetInfo.
                bet.Button.SubscribeOnClicked(() => OnBetButtonPressed(bet));
            }
        }

        private void PrepareIcons(Dictionary<int, List<List<int>>> payTables)
        {
            foreach (var payTable in payTables)
            {
                // Pay-table keys are icon ids; an entry with no matching icon object or with any
                // missing text slot is dropped, so the pay tables may list icons the scene lacks.
                var iconInfo = GetIconInfo(payTable.Key, payTable.Value);
                if (iconInfo != null)
                {
                    _icons.Add(iconInfo);
                }
            }
        }

        private IconInfo GetIconInfo(int id, List<List<int>> prices)
        {
            var icon = FindById<GameComponent>(string.Format(IconTemplate, id));
            if (icon == null)
            {
                return null;
            }

            // The slot count comes from the first price row, and First throws on an empty price
            // list; no other row may be longer, because UpdateIconsTexts indexes Text by each
            // row's own length.
            var iconInfo = new IconInfo
            {
                Id = id,
                Prices = prices,
                Text = new GameComponent[prices.First().Count]
            };

            for (var i = 0; i < prices.First().Count; i++)
            {
                iconInfo.Text[i] = icon.FindById<GameComponent>(string.Format(IconTextTemplate, i + IdCorrection));
            }
            // A single missing text object drops the whole icon rather than leaving gaps.
            if (iconInfo.Text.Any(x => x == null))
            {
                return null;
            }

            return iconInfo;
        }

        private void UpdateIconsTexts(int denominationId, double bet)
        {
            foreach (var icon in _icons)
            {
                // denominationId must be a valid row index into every kept icon's Prices, so each
                // pay table needs a row for every bet position that can be shown.
                var prices = icon.Prices[denominationId];

                for (var i = 0; i < prices.Count; i++)
                {
                    var price = (prices[i] * bet / ICON_PRICE_DIVIDER).ToShortenedString(3);
                    icon.Text[i].GetFormattedTextLine().Text = string.Format(IconPriceTemplate, price);
                }
            }
        }

        /// <summary>
        /// Matches the bet manager's current feature id against the buttons and falls back to the
        /// last button if none matches; Last throws when _bets is empty. Only that button's idle
        /// animation loops.
        /// </summary>
        protected virtual void FindAndSetCurrentDenomination()
        {
            var currentFeature = _betManager.Feature;
            var betId = currentFeature.Id;


            var bet = _bets.FirstOrDefault(x => x.BetId == betId);
            if (bet == null)
            {
                bet = _bets.Last();
            }

            UpdateIconsTexts(bet.DenominationId, bet.Bet);

            _actionActivator.Action = new RepeatInterval(bet.IdleAnimation);
            _actionActivator.Start();
        }

        private void StartIdleAnimation()
        {
            var idleAnimation = CreateIdleAnimation();
            _actionActivator.Action = new RepeatInterval(idleAnimation);
            _actionActivator.Start();
        }

        /// <summary>
        /// Walks the bets from last to first, and for each one updates the payouts, then plays its
        /// idle and reset animations; with three bets the loop shows positions 2, 1, 0, then
        /// repeats.
        /// </summary>
        private AbstractIntervalAction CreateIdleAnimation()
        {
            var actions = new List<AbstractIntervalAction>();

            for (var i = _bets.Count - 1; i >= 0; i--)
            {
                var bet = _bets[i];
                // bet is declared inside the loop body, so each closure keeps its own BetInfo.
                actions.Add(new FuncIntervalAction(() => UpdateIconsTexts(bet.DenominationId, bet.Bet), true));
                actions.Add(bet.IdleAnimation);
                actions.Add(bet.ResetAnimation);
            }

            return new SeriesAction(actions);
        }

        /// <summary>
        /// Resets every button in parallel and turns off touch on all of them, so no further press
        /// registers while the selection plays.
        /// </summary>
        private AbstractIntervalAction CreateResetAnimation()
        {
            var actions = new List<AbstractIntervalAction>();
            _bets.ForEach(bet => actions.Add(bet.ResetAnimation));
            actions.Add(new FuncIntervalAction(() => _bets.ForEach(x => x.Button.SetButtonsTouchability(false)), true));

            return new ParallelInterval(actions);
        }

        private async void OnBetButtonPressed(BetInfo bet)
        {
            // The idle loop is stopped first so that its payout updates cannot overwrite the ones
            // for the chosen bet.
            _actionActivator.Stop();

            UpdateIconsTexts(bet.DenominationId, bet.Bet);

            // The bet is set and the popup closed only after both the reset and the selection
            // animations have finished.
            await _actionLauncher.StartActionAsync(CreateResetAnimation());
            await _actionLauncher.StartActionAsync(bet.SelectionAnimation);

            SetBet(bet.BetId);

            ClosePopup();
        }

        private void SetBet(int betId)
        {
            _betManager.SetFeatureId(betId);
            // BetChanged carries the manager's values as read after SetFeatureId, so listeners
            // receive the new bet.
            _eventAggregator.SendMessage(new BetChanged(_betManager.FeatureValue, _betManager.TotalFeatureValue));
        }

        private void ClosePopup()
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first; only the managed-dispose path stops the activator and
            // disposes the launcher.
            base.Dispose(disposing);
            if (disposing)
            {
                _actionActivator.Stop();
                _actionLauncher.Dispose();
            }
        }
    }
}
