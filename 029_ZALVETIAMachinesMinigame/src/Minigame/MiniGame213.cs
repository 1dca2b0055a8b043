/*
 * Turns server bonus responses for a 20-item pick game into round messages for the minigame
 * engine. The constructor passes the item count to the base class, which keeps _notSelectedItems;
 * each method here removes opened items from that set. ConvertResponseToMessage finds newly
 * revealed icons by comparing the server's icon list with _icons, builds an OpenItem message and,
 * once the bonus state is Finished, adds a reveal of every unopened item and a finish popup.
 * CreateRestoreMessages rebuilds opened items from parallel additional-value lists before play
 * resumes.
 */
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
using ZALVETIA.Machines.Minigame.Minigame.MiniGame184;

namespace ZALVETIA.Machines.Minigame.Minigame
{
    /// <summary>
    /// Отличия от 184:
    /// - Есть бонус-собирание коина в дополнение к разлету коинов.
    /// </summary>
    public class MiniGame213 : MiniGamePluginWithIdleTimer<BonusLevelResponse<Slot184BonusPrizeMessage>> {
        private const int ItemsCount = 20;
        /// <summary>
        /// Icons already turned into messages; only the part of each response's icon list beyond
        /// this count is treated as new.
        /// </summary>
        private List<long> _icons = new List<long>();

        private readonly System.Random _random = new System.Random();
        /// <summary>
        /// Icon id that always gets the Coins win type, whatever its prize type, and switches the
        /// finish popup to "win_jp".
        /// </summary>
        private const int LION = 4;

        private const string PicksKey = "picks";
        private const string WinCoinsKey = "winCoins";
        private const string WinTypeKey = "winType";
        private const string ItemIdKey = "itemId";

        public MiniGame213(IGameService gameService, MinigameStartParams startParams, int miniGameId, SlotsGame game) : base(1, miniGameId, gameService, startParams, ItemsCount, game) {}

        /// <summary>
        /// Picks holds the number of unopened items, while the "picks" value holds bonusMaxLevel
        /// minus bonusLevel; the two counts are separate.
        /// </summary>
        protected override void InitializeStartMessage(IRoundMessage initMessage, BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage) {
            base.InitializeStartMessage(initMessage, bonusMessage);

            initMessage.Picks = _notSelectedItems.Count;
            initMessage.SetValue(PicksKey, GetPicksLeft(bonusMessage));
            initMessage.TotalWin = (long)bonusMessage.totalWin;
        }

        /// <summary>
        /// The FinishRestore message is always returned; the AllItemsOpen message is queued only
        /// when both additional-value lists are present.
        /// </summary>
        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage) {
            List<int> winTypes = new List<int>();
            List<string> winValues = new List<string>();
            int index = -1;
            int type = -1;
            string value = "0";
            RoundMessage nextRoundMessage = new RoundMessage(MessageResult.Miniizer) {Result = MessageResult.AllItemsOpen};
            // Item ids and icons are parallel: position i of this list is paired with position i
            // of RESTORE_ICONS.
            List<int> userChoicesRestore = bonusMessage.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");
            List<int> restoreIcons = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");

            if (restoreIcons != null && userChoicesRestore != null) {
                _icons = restoreIcons.Select(i => (long) i).ToList() ?? _icons;
                var unique = userChoicesRestore.Distinct().ToList();

                // Each distinct item is shown once. For choices [3,7,3], item 3 matches positions
                // 0 and 2, so its type comes from the icon at position 2, the last hit.
                for (var i = 0; i < unique.Count; i++) {
                    var matches = userChoicesRestore.Where(c => c == unique[i]).ToList();
                    index = -1;
                    value = "0";

                    matches.ForEach(t => {
                        // The search starts after the previous hit so that repeated ids step
                        // through their own positions instead of finding the first one again.
                        index = userChoicesRestore.IndexOf(t, index + 1);
                        // GetPrizeMessage uses First, so an icon with no matching prize throws
                        // instead of being skipped.
                        var prizeMessage = GetPrizeMessage(bonusMessage, restoreIcons[index]);
                        type = restoreIcons[index] == LION ? (int)WinType.Coins : GetWinType(prizeMessage.type);
                        // A zero multiplier keeps the previous value of the same item; it starts
                        // at "0" for each item.
                        value = prizeMessage.multiplier > 0 ? FormatWinValue(prizeMessage.multiplier * bonusMessage.averageBet) : value;
                    });
                    
                    winTypes.Add(type);
                    winValues.Add(value);
                }

                // Removing the restored items keeps later Picks counts and the final reveal
                // limited to items that are still closed.
                for (int i = 0; i < unique.Count; i++) {
                    _notSelectedItems.Remove(unique[i]);
                }

                // Не указываем параметр PlayUserChoiceAnimaion(в него присваеваем false),
                // чтобы проиграть анимацию всех открытых предметов и
                // при этом пункт меню не проиграет анимацию установленным выбраным предметам.
                nextRoundMessage.SetValue(ItemIdKey, unique);
                nextRoundMessage.SetValue(WinTypeKey, winTypes);
                nextRoundMessage.SetValue(WinCoinsKey, winValues);
                nextRoundMessage.SelectionArgs = new SelectionEventArgs(unique, -1);
                nextRoundMessage.Picks = _notSelectedItems.Count;

                RestoreMessages.Add(nextRoundMessage);
            }
            
            // TotalWin is taken from amount here, as in OpenItem messages, while the start and
            // finish messages use totalWin.
            RoundMessage prizeMessages = new RoundMessage(MessageResult.Miniizer) {Result = MessageResult.FinishRestore};

            prizeMessages.Picks = _notSelectedItems.Count;
            prizeMessages.TotalWin = (long)bonusMessage.amount;
            prizeMessages.SetValue(PicksKey, GetPicksLeft(bonusMessage));

            return new NextRoundMessage(1, prizeMessages) {PlayStartAnimation = false};
        }

        /// <summary>
        /// As an iterator, this method does nothing until it is enumerated, so _icons and
        /// _notSelectedItems change only when the caller reads the messages.
        /// </summary>
        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage, int localSelection) {
            int type = -1;
            string value = "0";
            // Icons appended since the last response. If the server list is shorter than _icons,
            // GetRange throws.
            var elementsForShow = bonusMessage.icons.GetRange(_icons.Count, bonusMessage.icons.Count - _icons.Count);
            _icons = bonusMessage.icons;

            // With several new icons, the type comes from the last one and the value from the last
            // one with a positive multiplier. If there is none, the value stays "0".
            for (var i = 0; i < elementsForShow.Count; i++) {
                var prizeMessage = GetPrizeMessage(bonusMessage, elementsForShow[i]);
                type = elementsForShow[i] == LION ? (int)WinType.Coins : GetWinType(prizeMessage.type);
                value = prizeMessage.multiplier > 0 ? FormatWinValue(prizeMessage.multiplier * bonusMessage.averageBet) : value;
            }
            
            _notSelectedItems.Remove(bonusMessage.userSelection);

            // A jackpot prize shows the pick animation, and the picks shown before it are one
            // lower than the current picks left.
            var isPick = type == (int)WinType.Progressive;

            RoundMessage uMouseResposne = new RoundMessage(MessageResult.Miniizer) {Result = MessageResult.OpenItem};
            uMouseResposne.SetValue(ItemIdKey, bonusMessage.userSelection);
            uMouseResposne.SetValue(WinTypeKey, type);
            uMouseResposne.SetValue(WinCoinsKey, value);
            uMouseResposne.SetValue(PicksKey, GetPicksLeft(bonusMessage));
            uMouseResposne.SetValue("isPick", isPick ? "anim" : "default");
            uMouseResposne.SetValue("picksBefore", isPick ? GetPicksLeft(bonusMessage) - 1 : GetPicksLeft(bonusMessage));
            uMouseResposne.SetValue("picksAnim", isPick ? "win" : "anim");

            uMouseResposne.SelectionArgs = GetSelectionArgs(bonusMessage.userSelection);
            uMouseResposne.Picks = _notSelectedItems.Count;
            uMouseResposne.TotalWin = (long)bonusMessage.amount;

            yield return uMouseResposne;
            
            // Clearing the queue before the reveal and finish messages stops queued messages from
            // playing after the game has ended.
            if (BonusGameState == BonusState.Finished) {
                StopMessagesQueue(true);
                ClearMessagesQuery();

                // все пики закончились, отправляем сообщение об окончании
                yield return GetFinalMessage(bonusMessage);
                IRoundMessage prizeMessage = GetFinishMessage(bonusMessage);
                yield return new NextRoundMessage(MiniGameEngine.LastRoundIndex, prizeMessage);
                // Runs only after the caller asks for one more element past the finish message, so
                // a consumer that stops early never sends the event.
                SendProgressiveCompletedEvent();
            }
        }

        protected override IRoundMessage GetFinishMessage(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage, string formula = null) {
            var prizeMessage = base.GetFinishMessage(bonusMessage, formula); 
            prizeMessage.TotalWin = (long)bonusMessage.totalWin;
            // Checks every icon in the response, not only the last pick.
            prizeMessage.SetValue("popupState", bonusMessage.icons.IndexOf(LION) > -1 ? "win_jp" : "win");
            prizeMessage.SetValue(WinCoinsKey, (long)bonusMessage.totalWin);
            return prizeMessage;
        }

        protected override string[] IdleAnimationsIds() => new[] {"jump"};

        private string FormatWinValue(double win) => win.ToShortenedString();

        private IMessageCore GetFinalMessage(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage) {
            var types = new List<int>();
            var values = new List<string>();
            
            // Sort, Reverse and RemoveRange act on the response's own values list, so they change
            // bonusMessage.values itself.
            var openningValues = bonusMessage.values;
            // The remaining values are sorted descending and trimmed from the low end so their
            // count matches the unopened items. Example: 3 items left and 5 values drop the 2
            // smallest. If there are fewer values than items, diff is not positive and no values
            // get removed, so the lists may not line up.
            var diff = openningValues.Count - _notSelectedItems.Count;
            openningValues.Sort();
            openningValues.Reverse();

            if (diff > 0) {
                openningValues.RemoveRange(openningValues.Count - diff, diff);
            }

            // Random sort keys shuffle the kept values. They are then paired by position with the
            // unopened item ids.
            var FinalValues = openningValues.OrderBy(a => _random.Next()).ToList();

            for (var i = 0; i < FinalValues.Count; i++) {
                var prizeMessage = GetPrizeMessage(bonusMessage, FinalValues[i]);
                var type = FinalValues[i] == LION ? (int)WinType.Coins : GetWinType(prizeMessage.type);
                // A zero multiplier borrows the multiplier of the last remaining value, which
                // after the descending sort and trim is the smallest one kept.
                var multiplier = (prizeMessage.multiplier > 0 ? prizeMessage.multiplier : GetPrizeMessage(bonusMessage, openningValues.Last()).multiplier) * bonusMessage.averageBet;

                types.Add(type);
                values.Add(FormatWinValue(multiplier));
            }

            RoundMessage fMouseResposne = new RoundMessage(MessageResult.Miniizer) {Result = MessageResult.DoubleOpenItems};
            fMouseResposne.SetValue(ItemIdKey, _notSelectedItems);
            fMouseResposne.SetValue(WinTypeKey, types);
            fMouseResposne.SetValue(WinCoinsKey, values);

            return fMouseResposne;
        }

        /// <summary>
        /// Picks left from the server's levels. For example, max level 5 at level 3 gives 2.
        /// </summary>
        private long GetPicksLeft(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage) => bonusMessage.bonusMaxLevel - bonusMessage.bonusLevel;

        /// <summary>
        /// Bonus prize ids are matched against both icons and final values. First throws
        /// InvalidOperationException when no prize has the id.
        /// </summary>
        private Slot184BonusPrizeMessage GetPrizeMessage(BonusLevelResponse<Slot184BonusPrizeMessage> bonusMessage, long bonusPrizeId) => bonusMessage.bonusPrizeMessages.First(x => x.id == bonusPrizeId);

        /// <summary>
        /// Only JACKPOT maps to Progressive and every other prize type maps to Free. The Coins
        /// override for LION is applied by the callers.
        /// </summary>
        private int GetWinType(BonusPrizeType type) => type == BonusPrizeType.JACKPOT ? (int)WinType.Progressive : (int)WinType.Free;
    }
}
