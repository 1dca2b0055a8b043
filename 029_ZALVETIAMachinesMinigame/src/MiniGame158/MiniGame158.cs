using System;
using System.Collections.Generic;
using System.Linq;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Minigame.MiniGame158
{
    /// <summary>
    /// A pick game on lines of buttons (179's books stand on it; each game gives its lines): the player picks one
    /// button a line, the first line first; the server is sent the button's place on its line and answers the
    /// values of the line's places (GetIconsValues); the pick shows its value, the line's other buttons theirs
    /// (a multiplier as "x" and its value; by default a negative value is one), and the game goes on to the next
    /// line until the server finishes the bonus, whose last round shows the total win.
    /// </summary>
    public abstract class MiniGame158 : MiniGamePluginV3.MiniGamePluginV3
    {
        private IButtonLineSet _lines;
        private int _lineCount;
        private int _line;

        protected MiniGame158(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int subGameId = 158)
            : base(subGameId, gameService, startParams, game)
        {
        }

        /// <summary>The game's lines, each a range of the round's buttons.</summary>
        protected abstract List<IButtonSet> CreateButtons();

        /// <summary>The values of the line's places as the answer tells them.</summary>
        protected virtual List<long> GetIconsValues(BonusLevelResponse bonusMessage)
        {
            return bonusMessage.icons;
        }

        protected virtual bool IsMultiplier(int index, long value, List<int> multiplierIndexes)
        {
            return value < 0;
        }

        protected virtual bool IsWin(long value)
        {
            return value != 0;
        }

        /// <summary>The text a place's value shows.</summary>
        protected virtual string FormatWin(int index, long value, List<int> multiplierIndexes)
        {
            return IsMultiplier(index, value, multiplierIndexes) ? string.Format("x{0}", Math.Abs(value)) : value.ToShortenedString();
        }

        /// <summary>The round that shows the game's end (the last, unless a game says).</summary>
        protected virtual INextRoundMessage GetLastRoundMessage(BonusLevelResponse response, IRoundMessage finishMessage)
        {
            return new NextRoundMessage(MiniGameEngine.LastRoundIndex, finishMessage);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse response)
        {
            base.InitializeStartMessage(initMessage, response);
            var buttons = CreateButtons();
            _lines = new ButtonLineSet(buttons);
            _lineCount = buttons.Count;
            _line = 0;
            initMessage.Picks = _lineCount;
            initMessage.SetValue("line", _line);
        }

        /// <summary>The server is sent the place of the button on its line.</summary>
        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            if (e.ValueToServer != NO_SELECTION && _lines != null)
            {
                e.ValueToServer = _lines.GetButtonIndex(e.ValueToServer);
            }
            base.OnUserSelection(sender, e);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var values = GetIconsValues(response) ?? new List<long>();
            var multipliers = response.additionalIcons;
            var place = response.userSelection;
            var value = place < values.Count ? values[place] : (long)response.levelAmount;
            var message = new RoundMessage(IsWin(value) ? MessageResult.Win : MessageResult.Lose)
            {
                TotalWin = response.amount,
                Picks = _lineCount - _line - 1,
                SelectedValue = value,
                SelectionArgs = GetSelectionArgs(_lines.GetButtonId(_line, place))
            };
            message.SetValue("line", _line);
            message.SetValue("selectedWin", FormatWin(place, value, multipliers));
            message.SetValue("lineButtons", _lines.GetButtonsOnLine(_line));
            message.SetValue("lineWins", _lines.GetButtonsOnLine(_line).Select((id, i) => i < values.Count ? FormatWin(i, values[i], multipliers) : string.Empty).ToList());
            _line = Math.Min(_line + 1, _lineCount - 1);
            yield return message;
            if (BonusGameState == BonusState.Finished)
            {
                yield return GetLastRoundMessage(response, GetFinishMessage(response));
            }
        }
    }
}
