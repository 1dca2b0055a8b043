using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot86
{
    /// <summary>
    /// Machine 86's progressive pick game (as its variant MiniGame863 and the pick games beside it, 115's
    /// first): the player opens items with the keys the bonus gives (bonusMaxLevel), each pick's prize is added to the
    /// win shown, and the last pick reveals the items left and ends on the final round with the bonus's total win.
    /// The variants change the items, settings file, keys shown, values' form and finish message.
    /// </summary>
    public class MiniGame861 : MiniGamePluginV3
    {
        private int _picksTotal;
        private List<int> _notSelectedIndexes;
        protected int _picksLeft;
        protected double _totalWin;

        public MiniGame861(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 86, gameService, startParams, game)
        {
        }

        /// <summary>The items to pick from (invented: no file gives the first variant's).</summary>
        protected virtual int GetItemsCount()
        {
            return 12;
        }

        /// <summary>The rounds' settings in machine 86's package (the first variant's: invented beside 863's config3).</summary>
        protected override string GetConfigFileName()
        {
            return "progressive/config1.xml";
        }

        /// <summary>The keys shown to the player: all the bonus gives.</summary>
        protected virtual int GetKeysCount()
        {
            return _picksTotal;
        }

        /// <summary>A prize as its item shows it: coins, shortened.</summary>
        protected virtual object GetFormattedValue(double value)
        {
            return value.ToShortenedString(3, "#,0");
        }

        /// <summary>Each pick's answer: the item opened; on the last, the items left revealed and the final round.</summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            _notSelectedIndexes.Remove(response.userSelection);
            _picksLeft--;
            _totalWin += response.levelAmount;

            var pick = new RoundMessage(MessageResult.COMMAND) { Result = MessageResult.NEXT_ROUND };
            pick.SetValue("selectedIndex", response.userSelection);
            pick.SetValue("selectedValue", GetFormattedValue(response.levelAmount));
            pick.SetValue("selectedState", "win");
            pick.SetValue("notSelectedIndexes", _notSelectedIndexes);
            pick.SetValue("keysCount", GetKeysCount());
            pick.SetValue("winAmount", _totalWin);
            pick.SelectionArgs = GetSelectionArgs(response.userSelection);
            yield return pick;

            if (BonusGameState == BonusState.END)
            {
                var reveal = new RoundMessage(MessageResult.COMMAND) { Result = MessageResult.FINISH };
                reveal.SetValue("notSelectedIndexes", _notSelectedIndexes);
                reveal.SetValue("notSelectedValues", _notSelectedIndexes.Where(index => index < (response.icons?.Count ?? 0))
                    .Select(index => GetFormattedValue(response.icons[index])).ToList());
                yield return reveal;
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, GetFinishMessage(response));

                SendProgressiveCompletedEvent();
            }
        }

        /// <summary>A new game: all the keys and items, the win from its start.</summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            _picksTotal = _picksLeft = bonusMessage.bonusMaxLevel;
            _notSelectedIndexes = Enumerable.Range(0, GetItemsCount()).ToList();
            initMessage.SetValue("winAmount", _totalWin);
            initMessage.SetValue("keysCount", GetKeysCount());
        }

        /// <summary>A restored game: the items the server says were picked opened again, their prizes in the win.</summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            _picksTotal = bonusMessage.bonusMaxLevel;
            _picksLeft = _picksTotal - bonusMessage.userChoices.Count;
            _notSelectedIndexes = Enumerable.Range(0, GetItemsCount()).Except(bonusMessage.userChoices).ToList();
            _totalWin += bonusMessage.userChoices.Where(index => index < bonusMessage.icons.Count).Sum(index => (double)bonusMessage.icons[index]);

            var start = new RoundMessage(MessageResult.COMMAND) { Result = MessageResult.START };
            start.SetValue("winAmount", _totalWin);
            start.SetValue("keysCount", GetKeysCount());
            var uncover = new RoundMessage(MessageResult.COMMAND) { Result = MessageResult.RestoreSelected };
            uncover.SetValue("selectedIndexes", bonusMessage.userChoices);
            uncover.SetValue("selectedValues", bonusMessage.userChoices.Where(index => index < bonusMessage.icons.Count)
                .Select(index => GetFormattedValue(bonusMessage.icons[index])).ToList());
            uncover.SelectionArgs = new SelectionEventArgs(bonusMessage.userChoices);
            RestoreMessages.Add(uncover);
            return new NextRoundMessage(0, start);
        }
    }
}
