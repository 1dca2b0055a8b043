/*
 * Runs a single-round pick game in which each pick reveals an item index and a counter per index
 * records how often that item was hit. InitializeStartMessage sizes those counters from
 * additionalIcons and records which indices carry free spins, so it must run before any pick is
 * applied. Live picks in ConvertResponseToMessage and replayed picks in CreateRestoreMessages both
 * pass through SetWinItem, which increments the counters. On completion, exactly three hits on a
 * free-spin index set FreeSpinsCount from the amount, and OnRoundReady then ends the minigame
 * instead of showing a finish message.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Messaging;
using Evtero;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;

namespace ZALVETIA.Machines.Minigame
{
    public class MiniGame51 : MiniGamePluginV3.MiniGamePluginV3
    {
        /// <summary>
        /// Hit counter per item index, with one slot for each int entry of additionalIcons.
        /// </summary>
        private readonly List<int> _winCombination;
        private readonly List<string> _templates;
        /// <summary>
        /// Indices whose additionalIcons value is positive; sent to the client as PigIndex.
        /// </summary>
        private readonly List<int> _freespeens;

        public MiniGame51(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 51, gameService, startParams, game)
        {

            _freespeens = new List<int>();
            _winCombination = new List<int>();
            // Format strings chosen by item index; there are four, so item indices above 3 have no
            // template.
            _templates = new List<string> {"dollar_{0}", "gold_{0}", "ring_{0}", "diam_{0}"};
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage,
            BonusLevelResponse bonusMessage)
        {
            base.InitializeStartMessage(initMessage, bonusMessage);
            var values = bonusMessage.values.Cast<object>();
            // OfType keeps only int entries, so counter slots and free-spin indices follow
            // positions among those entries.
            var freespins = bonusMessage.additionalIcons.OfType<int>().ToList();
            // Each call appends to both lists and does not reset earlier counters.
            for (byte i = 0; i < freespins.Count; i++)
            {
                if (freespins[i] > 0)
                {
                    _freespeens.Add(i);
                }
                _winCombination.Add(0);
            }
            initMessage.Picks = 9;
            initMessage.AllValues = values;
            initMessage.SetValue("PigIndex", _freespeens);
            initMessage.SetValue("StartAnimation", this.BonusGameState == BonusState.InProgress ? "game" : "init");
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // Automatic selections skip the base handling and request the start message instead.
            if (e.SendType == SendType.Auto)
            {
                MiniGameEngine.ProceedMessage(new RoundMessage(MessageResult.Info)
                {
                    Result = MessageResult.NeedStartMessage
                });
            }
            else
            {
                base.OnUserSelection(sender, e);
            }
        }

        protected override INextRoundMessage CreateRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var init = new RoundMessage(MessageResult.Info);
            InitializeStartMessage(init, bonusMessage);
            for (int i = 0; i < bonusMessage.userChoices.Count; i++)
            {
                var index = bonusMessage.userChoices[i];
                // icons[i] is the item index revealed for choice i, and replaying it increments
                // that counter, so after restore the counters match the saved picks.
                RestoreMessages.Add(GetRoundMessage(index, (int)bonusMessage.icons[i]));
            }
            if (!RestoreMessages.Any())
            {
                // With no saved choices, one SlotResult message is added so the restore list is
                // not empty.
                RestoreMessages.Add(new RoundMessage(MessageResult.Info) { Result = MessageResult.SlotResult });
            }
        

            return new NextRoundMessage(0, init);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response,
            int localSelection)
        {
            // levelAmount is the item index the pick revealed.
            yield return GetRoundMessage(response.userSelection, (int) response.levelAmount);
            if (BonusGameState == BonusState.Completed)
            {
                StopMessagesQueue(true);
                ClearMessagesQuery();
                yield return GetLastRoundMessage(response.icons);


                foreach (var index in _freespeens)
                {
                    // Only the first index with exactly three hits counts; the loop stops there.
                    if (_winCombination[index] == 3)
                    {
                        FreeSpinsCount = (int)response.amount;
                        break;
                    }
                }
                // FreeSpinsCount also stays zero when no free-spin index reached three hits or the
                // amount is zero, and in both cases the finish message is sent.
                if (FreeSpinsCount == 0)
                {
                    yield return new NextRoundMessage(1, GetFinishMessage(response));
                }
            }
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            if (FreeSpinsCount > 0)
            {
                // With free spins won, no finish message was queued, so the minigame ends here
                // once the round is ready.
                OnMiniGameEnded(this,new GameMessage());
            }
        }

        private IRoundMessage GetRoundMessage(int selectionIndex, int index)
        {
            var message = new RoundMessage(MessageResult.Info)
            {
                SelectionArgs = GetSelectionArgs(selectionIndex)
            };
            SetWinItem(message, index);
            return message;
        }


        private void SetWinItem(IRoundMessage message, int index)
        {
            // Index 1 on its first hit gives ItemId "1_1" and ParticlePosition "gold_1"; the index
            // must be valid for both _winCombination and _templates.
            _winCombination[index]++;
        
            var template = _templates[index];
            message.SetValue("ItemIndex", index);
            message.SetValue("ItemId", $"{index}_{_winCombination[index]}");
            message.SetValue("ParticlePosition", string.Format(template, _winCombination[index]));
        }

        private IMessageCore GetLastRoundMessage(IEnumerable<long> values)
        {
            var message = new RoundMessage(MessageResult.Info)
            {
                Result = MessageResult.SlotResult,
                AllValues = values.Cast<object>()
            };
            return message;
        }
    }
}
