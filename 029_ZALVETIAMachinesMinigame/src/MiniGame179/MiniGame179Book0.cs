/*
 * Defines the book and chest bonus games for machine 179. The three book variants reuse
 * MiniGame158 and differ in config file, button sets and how prize values are formatted. The third
 * variant also treats a value of 0 as a jackpot and passes the jackpot amount to its messages. The
 * chest game is a six-item pick game that moves the current round scene into "bonus_holder". It
 * turns each server response into a round message with a counting win animation. When the bonus
 * state is Finish, it adds a reveal of the items not picked and a message that jumps to the last
 * round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGame158;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Slot.SlotCommon.Slot179;
using ContentSystem;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Utils;
using ReelsEngine.V2ToV3Migration;
using Reelsengine = ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;

using ZALVETIA.Machines;

namespace ZALVETIA.Machines.Minigame.MiniGame179
{
    public class MiniGame179Book0 : MiniGame158.MiniGame158
    {
        public MiniGame179Book0(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(gameService, startParams, game, 179)
        {
        }

        protected override string GetConfigFileName()
        {
            return "bonus/book/book0.xml";
        }

        /// <summary>
        /// Five button sets indexed 0 to 4; their last two arguments run without gaps from 0 to 18.
        /// </summary>
        protected override List<IButtonSet> CreateButtons()
        {
            return new List<IButtonSet> { new ButtonSet(0, 0, 4), new ButtonSet(1, 5, 8), new ButtonSet(2, 9, 12), new ButtonSet(3, 13, 15), new ButtonSet(4, 16, 18) };
        }

        /// <summary>
        /// Prefers bonusGamePrizes, cast to long, and falls back to icons only when that list is
        /// null.
        /// </summary>
        protected override List<long> GetIconsValues(BonusLevelResponse bonusMessage)
        {
            if (bonusMessage.bonusGamePrizes == null)
                return bonusMessage.icons;

            return bonusMessage.bonusGamePrizes.Select(x => (long) x).ToList();
        }

        /// <summary>
        /// The value is not used; only membership of the index counts, and a null list means no
        /// multipliers.
        /// </summary>
        protected override bool IsMultiplier(int index, long value, List<int> multiplierIndexes)
        {
            return multiplierIndexes != null && multiplierIndexes.Contains(index);
        }

        /// <summary>
        /// Signs are dropped: a value of -3 at a multiplier index shows as "x3", and other values
        /// use the shortened number form.
        /// </summary>
        protected override string FormatWin(int index, long value, List<int> multiplierIndexes)
        {
            long result = Math.Abs(value);
            return IsMultiplier(index, value, multiplierIndexes)
                ? string.Format("x{0}", result)
                : result.ToShortenedString();
        }
    }

    public class MiniGame179Book1 : MiniGame179Book0
    {
        public MiniGame179Book1(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(gameService, startParams, game)
        {

        }

        protected override string GetConfigFileName()
        {
            return "bonus/book/book1.xml";
        }
    }

    public class MiniGame179Book2 : MiniGame179Book0
    {
        /// <summary>
        /// Popup round indices chosen in GetLastRoundMessage: 2 for a jackpot result, 1 otherwise.
        /// </summary>
        private const int WinPopupIndex = 1;
        private const int JackpotWinPopupIndex = 2;
        private const string JackpotValueName = "jackpotValue";

        public MiniGame179Book2(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(gameService, startParams, game)
        {
        }

        protected override string GetConfigFileName()
        {
            return "bonus/book/book2.xml";
        }

        /// <summary>
        /// Both the start message and the restore message carry levelAmount under "jackpotValue",
        /// so a restored game shows the same jackpot.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            initMessage.SetValue(JackpotValueName, bonusMessage.levelAmount);
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            INextRoundMessage message = base.CreateRestoreMessages(bonusMessage);
            message.RoundMessage.SetValue(JackpotValueName, bonusMessage.levelAmount);

            return message;
        }

        /// <summary>
        /// A prize value of exactly 0 stands for the jackpot here.
        /// </summary>
        private bool IsJackpot(long value)
        {
            return value == 0;
        }

        /// <summary>
        /// Counts the jackpot value 0 as a win even when the base check rejects it.
        /// </summary>
        protected override bool IsWin(long value)
        {
            return base.IsWin(value) || IsJackpot(value);
        }

        protected override string FormatWin(int index, long value, List<int> multiplierIndexes)
        {
            return IsJackpot(value) ? "JACKPOT" : base.FormatWin(index, value, multiplierIndexes);
        }

        protected override INextRoundMessage GetLastRoundMessage(BonusLevelResponse response, IRoundMessage finishMessage)
        {
            var userIndex = response.userSelection;
            // userSelection indexes the icons when there is more than one; with a single icon that
            // icon is used whatever the selection.
            var result = response.icons.Count > 1 ? response.icons[userIndex] : response.icons[0];
            return new NextRoundMessage(IsJackpot(result) ? JackpotWinPopupIndex : WinPopupIndex, finishMessage);
        }

        /// <summary>
        /// Splits the total win: totalWin 1500 with levelAmount 1000 gives jackpotWin 1000 and
        /// coinsWin 500.
        /// </summary>
        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            IRoundMessage message = base.GetFinishMessage(response, formula);
            double jackpot = response.levelAmount;
            message.SetValue("jackpotWin", jackpot);
            message.SetValue("coinsWin", response.totalWin - jackpot);
            return message;
        }
    }

    public class MiniGame179Chest : MiniGamePluginWithIdleTimer<BonusLevelResponse, Slot179Config>
    {
        private const int ItemsCount = 6;
        private GameComponent _firstRoundHolder;
        /// <summary>
        /// Indices picked so far; the base's _notSelectedItems list is kept as its complement.
        /// </summary>
        private readonly List<int> _selectedItems = new List<int>();
        /// <summary>
        /// Read from the start message's jackpot field; the win animation counts up from this
        /// value.
        /// </summary>
        private double _startEnergy;

        public MiniGame179Chest(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 179, gameService, startParams, ItemsCount, game)
        {
        }

        protected override string GetConfigFileName()
        {
            return "bonus/chest/chest.xml";
        }

        /// <summary>
        /// Creates only the idle timer for the loading screen.
        /// </summary>
        public override void CreateLoadingScreen()
        {
            base.CreateIdleTimer(SlotsGame);
        }

        protected override KeyValuePair<string, ContentNode>? CreateIPadFooterBorder(IContentProvider contentProvider)
        {
            return null;
        }

        /// <summary>
        /// Detaches the current round scene from its parent before adding it to "bonus_holder", so
        /// the scene has only one parent.
        /// </summary>
        public override void Initialize()
        {
            _firstRoundHolder = Scene.GetParent().FindById<GameComponent>("bonus_holder");
            GameComponent firstRoundScene = MiniGameEngine.CurrentRound.Scene;
            
            firstRoundScene.GetParent().RemoveChild(firstRoundScene);
            _firstRoundHolder.AddChild(firstRoundScene);
        }

        /// <summary>
        /// The null check covers a Dispose call made before Initialize has found the holder.
        /// </summary>
        public override void Dispose()
        {
            _firstRoundHolder?.RemoveAllChildren();
            base.Dispose();
        }

        /// <summary>
        /// Runs as an iterator, so the selection bookkeeping happens only when the result is
        /// enumerated. On Finish it stops the timer and clears the message queue before yielding
        /// the reveal and the jump to the last round.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            _selectedItems.Add(response.userSelection);
            _notSelectedItems.Remove(response.userSelection);
            var roundMessage = new RoundMessage(MessageResult.Win);
            roundMessage.SetValue("selectedIndex", response.userSelection);
            roundMessage.SetValue("selectedValue", response.multiplayer);
            roundMessage.SetValue("winAmount", response.levelAmount.ToCommaSeparatedString());
            roundMessage.DynamicActions.Add("winAnimation", GetWinAnimation(response.levelAmount));

            yield return roundMessage;

            if (BonusGameState == Machines.BonusState.Finish)
            {
                StopTimer();
                StopMessagesQueue(true);
                ClearMessagesQuery();
                yield return GetFinalMessage(response);
                IRoundMessage finishMessage = GetFinishMessage(response);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
            }
        }

        /// <summary>
        /// Sends the progressive-completed event only when the last round becomes ready.
        /// </summary>
        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            if (e.RoundIndex == MiniGameEngine.LastRoundIndex)
            {
                SendProgressiveCompletedEvent();
            }
        }
        
        /// <summary>
        /// Returns null, so the chest game supplies no restore messages.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            return null;
        }

        /// <summary>
        /// Stores the starting energy for the win animation, shows it as the first win amount and
        /// allows one pick.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            _startEnergy = bonusMessage.jackpot;
            initMessage.SetValue("winAmount", _startEnergy.ToCommaSeparatedString());
            initMessage.Picks = 1;
        }

        private IMessageCore GetFinalMessage(BonusLevelResponse response)
        {
            var roundMessage = new RoundMessage(MessageResult.ResultVisualisation);
            roundMessage.SetValue("notSelectedIndexes", _notSelectedItems);
            // Reveals the values at positions not picked: icons [5, 10, 20] with pick 1 give 5 and
            // 20; the Where runs lazily when the value is read.
            roundMessage.SetValue("notSelectedValues", response.icons.Where((value, index) => !_selectedItems.Contains(index)));

            return roundMessage;
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse response, string formula = null)
        {
            var message = base.GetFinishMessage(response, formula);
            message.SetValue("TotalWinResult", response.levelAmount);
            return message;
        }

        /// <summary>
        /// Counts from _startEnergy to win over the configured time and shows rounded values on the
        /// way; Done writes the exact final amount.
        /// </summary>
        private AbstractIntervalAction GetWinAnimation(double win)
        {
            var totalWinTxt = MiniGameEngine.CurrentRound.Scene.FindById<GameComponent>("energy_win");
            var action = new InterpolateIntervalAction<double>().WithParameters((float)CustomConfig.Progressive.BonusWinCountingTime, _startEnergy, win, MathHelper.LinearInterpolation);
            action.ValueChange += x => totalWinTxt.GetFormattedTextLine().Text = Math.Round(x).ToCommaSeparatedString();
            action.Done += () => totalWinTxt.GetFormattedTextLine().Text = win.ToCommaSeparatedString();

            return action;
        }
    }
}
