/*
 * Adapts the 190 pick game to a scene where each clickable button is the "item_btn" child of an
 * "item_N" node, and where every state string sent to the scene joins its parts with underscores.
 * The start message adds the response's MaxTotalWin as comma-separated text and an "up" state for
 * the current Level. Coin prizes map to win state 4 and jackpots to their jackpot id, while the
 * bonus-completed and pick-again hooks are left empty.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Minigame.Minigame.MiniGame190;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Messaging;

using System.Collections.Generic;
using System.Linq;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame212
{
    public class MiniGame212 : MiniGame190.MiniGame190<MiniGame190PickItem, Slot212BonusLevelResponse>
    {
        private const string UpState =  "upState";
        private const string MaxWinAmount = "maxWinAmount";

        /// <summary>
        /// Bonus ids 39 to 42 map to levels 0 to 3, and ids 37 and 38 map to levels 4 and 5.
        /// </summary>
        protected override IDictionary<int, int> BonusIdToLevel { get; } = new Dictionary<int, int>
        {
            {39, 0},
            {40, 1},
            {41, 2},
            {42, 3},
            {37, 4},
            {38, 5}
        };

        protected override int ItemsOffset => 0;
        protected override int MaxPicks => 0;

        public MiniGame212(
            IGameService gameService,
            MinigameStartParams startParams,
            SlotsGame game
        ) : base(gameService, startParams, game)
        {
        }

        protected override void InitializeItem(MiniGame190PickItem item)
        {
            item.Button = this.Scene.FindById<AbstractNode>($"item_{item.ItemIndex}").FindById("item_btn");
            item.Button.SetIsTouchable(!item.IsSelected);
            item.Button.SubscribeOnClicked(() => ProcessButtonClick(item));
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, Slot212BonusLevelResponse response)
        {
            initMessage.SetValue(MaxWinAmount, response.MaxTotalWin.ToCommaSeparatedString());
            initMessage.SetValue(LevelName, Level);
            initMessage.SetValue(ActiveIndexesName, ActiveIndexes);
            initMessage.SetValue(UpState, FormatState("up", Level));
        }
        protected override void SetSelectedItemWinType<T>(RoundMessage message, T winType)
        {
            // Whatever type T is, the base receives a string, e.g. level 2 and win type 4 give
            // "win_2_4".
            base.SetSelectedItemWinType<string>(message, FormatState("win", Level, winType));
        }

        protected override void SetSelectedItemWinTypes<T>(RoundMessage message, IList<T> winTypes)
        {
            base.SetSelectedItemWinType<List<string>>(message, winTypes.Select(i => FormatState("win", Level, i)).ToList());
        }

        protected override void SetNotSelectedItemsWinType<T>(RoundMessage message, IList<T> winTypes)
        {
            // Each not-selected win type becomes a dim state, e.g. level 1 with type 0 gives
            // "dim_1_0".
            base.SetNotSelectedItemsWinType<string>(message, winTypes.Select(i => FormatState("dim", Level, i.ToString())).ToList());
        }

        protected override void NotifyBonusCompleted()
        {
        }

        protected override int GetWinState(bool isLast, Slot190BonusPrizeMessage message)
        {
            // Any prize type other than coins or jackpot keeps -1.
            var winState = -1;
            switch (message.type)
            {
                case BonusPrizeType.Coins:
                {
                    winState = 4;
                    break;
                }

                case BonusPrizeType.Jackpot:
                {
                    winState = message.jackpotId;
                    break;
                }
            }

            return winState;
        }

        protected override void AddRandomPickAgainIndexes(
            IList<MiniGame190PickItem> dimItems,
            int pickAgainCount)
        {
        }

        /// <summary>
        /// params object[] lets callers mix strings and numbers, and string.Join formats each of
        /// them with ToString.
        /// </summary>
        private string FormatState(params object[] args)
        {
            return string.Join("_", args);
        }
    }

    public class Slot212BonusLevelResponse : BonusLevelResponse<Slot190BonusPrizeMessage>
    {
        /// <summary>
        /// Sent as the start message's maxWinAmount value, formatted with ToCommaSeparatedString.
        /// </summary>
        public double MaxTotalWin { get; set; }
    }
}
