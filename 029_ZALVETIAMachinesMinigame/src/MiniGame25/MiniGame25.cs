/*
 * Runs a pick bonus on the old minigame engine over rounds 1, 2 and 3. Round 1 offers sixteen
 * carrot buttons and five picks. A zero-value carrot sends play to round 2, a single pick among
 * four eggs, which then returns to round 1. When the server reports the bonus state, play moves to
 * round 3. Server responses become `RoundMessageOld` messages passed to the engine. One shared
 * `_roundMessageContext` carries picks, total win, result and selection values across rounds. On
 * restore, `CreateCore` rebuilds the earlier picks from the start response, and `Start` replays
 * them after a delay. `FixConfig` patches the round XML by position before use.
 */
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Enums;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;
using Evtero.Xml;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Minigame.MiniGame25
{
    public class MiniGame25 : MiniGamePluginV3<BonusLevelResponse>
    {
        /// <summary>
        /// Maps each round index to a `SelectionInfo`. It is filled from round contexts the first
        /// time a round reports one, or from restore data for round 2. The stored entry is
        /// reapplied when that round is entered again.
        /// </summary>
        private readonly Dictionary<int, SelectionInfo> _context;
        /// <summary>
        /// Counts how many more ready events keep the current round; `OnRoundReady` switches rounds
        /// once it drops to zero or below.
        /// </summary>
        private int _roundSelections;
        /// <summary>
        /// Once set true, this flag stays true; it selects the final win or lose state and sound.
        /// </summary>
        private bool _wasJackPot;
        private const int EggCount = 4;
        private const int CarrotCount = 16;
        private readonly List<string> _carrotBtnId;
        private readonly List<string> _eggBtnId;
        private IEnumerable<IRoundMessage> _customRestoreMessages;
        private int _currentRoundIndex;
        /// <summary>
        /// A single message reused for every round; its picks start at 5 and
        /// `ConvertResponseToMessage` decrements them on each carrot pick.
        /// </summary>
        private readonly IRoundMessage _roundMessageContext;

        public MiniGame25(IGameService gameService, MinigameStartParams startParams, SlotsGame game)
            : base(1, 25, gameService, startParams, game)
        {
            _context = new Dictionary<int, SelectionInfo>();
            _roundMessageContext = new RoundMessageOld
            {
                Picks = 5
            };

            _carrotBtnId = new List<string>();
            for (int i = 0; i < CarrotCount; i++)
            {
                // Builds ids `item0` to `item15`, so a carrot's selection index is also its
                // position in this list.
                _carrotBtnId.Add(string.Format("item{0}", i));
            }

            _eggBtnId = new List<string>();
            for (int i = 0; i < EggCount; i++)
            {
                _eggBtnId.Add(string.Format("egg{0}.button", i));
            }            
        }

        protected override void CreateCore(BonusLevelResponse startGameMessage, MiniGameConfiguration gameConfig, int initialRoundId = 0)
        {
            MiniGameEngine = new MiniGameOld(Scene as ContainerNode, gameConfig, FadeElement, new UtilsService(), ResourceManager);

            // Restore messages are built before `LoadRound`, because `GetRestoreMessages` moves
            // `_currentRoundIndex` to 1 and sets `IsRestore` on the shared context.
            if (BonusGameState == BonusState.Restore)
            {
                _customRestoreMessages = GetRestoreMessages(startGameMessage).ToList();                
            }

            ((MiniGameOld)MiniGameEngine).LoadRound(_currentRoundIndex, _roundMessageContext);
        }

        public override void Start()
        {            
            var oldEngine = ((MiniGameOld)MiniGameEngine);
            oldEngine.Start(_roundMessageContext);

            if (BonusGameState == BonusState.Restore)
            {
                // The replay runs 1000 ms later on the game thread. The lines below therefore run
                // first: they copy the last replayed totals into the context and clear its restore
                // flag.
                Utils.BuildDelayedAction(() =>
                {
                    if (oldEngine != null)
                    {
                        oldEngine.ProceedMessage(_customRestoreMessages);
                    }
                }, 1000, Scene.Game.Platform.GameThreadEnvironment.SynchronizationContext);

                if (_customRestoreMessages.Any())
                {
                    var last  = (RoundMessageOld)_customRestoreMessages.Last();
                    ((RoundMessageOld)_roundMessageContext).TotalWin = last.TotalWin;
                    ((RoundMessageOld)_roundMessageContext).Picks = last.Picks;
                    ((RoundMessageOld)_roundMessageContext).Result = last.Result;
                }
                _roundMessageContext.IsRestore = false;
            }            
        }

        protected IEnumerable<IRoundMessage> GetRestoreMessages(BonusLevelResponse bonusMessage)
        {
            var messages = new List<IRoundMessage>();
            _currentRoundIndex = 1;
            var picks = _roundMessageContext.Picks;
            var totalWin = _roundMessageContext.TotalWin;
            _wasJackPot = bonusMessage.jackpot > 0;

            // These lists run in parallel. `eggValues[i]` is the value of the i-th carrot pick and
            // `selectedPlace[i]` is its carrot index. `jackPots` and `heartsSelected` are consumed
            // front to back, one entry per zero-value pick that led to an egg round.
            var eggValues = bonusMessage.GetAdditionalValueList<int>("RESTORE_ICONS");
            var selectedPlace = bonusMessage.GetAdditionalValueList<int>("RESTORE_CHOISES");
            var jackPots = bonusMessage.GetAdditionalValueList<int>("BONUS_ROUND");
            var heartsSelected = bonusMessage.GetAdditionalValueList<int>("ADDITIONAL_ITEMS");
            var isWonFicely = bonusMessage.GetAdditionalValue("USER_CHOISE_IN_NEW_LEWEL", false);

            if (heartsSelected != null)
            {
                // Builds round 2 selection state over egg indexes 0 to 3 and marks the restored
                // eggs. It is saved under key 2, so entering round 2 reapplies it.
                var heartsSelectionInfo = new SelectionInfo(_eggBtnId.Select(x => _eggBtnId.IndexOf(x)), _eggBtnId);
                foreach (var item in heartsSelected)
                {
                    heartsSelectionInfo.Select(item, _eggBtnId[item]);
                }
                heartsSelectionInfo.IsRestored = true;
                _context.Add(2, heartsSelectionInfo);
            }

            // Each replayed pick adds its value to the running total and spends one pick. For
            // example, starting at 5 picks, values 20, 0, 30 leave 4, 3 and 2 picks.
            for (int i = 0; i < eggValues.Count; i++)
            {
                var value = eggValues[i];
                totalWin += value;
                picks--;

                var message = new RoundMessageOld()
                {
                    SelectedValue = value,
                    Result = value > 0 ? MessageResult.Win : MessageResult.Lose,
                    TotalWin = totalWin,
                    Picks = picks
                };

                // A zero pick is handled as an egg round that already took place when it is not
                // the last pick or the flag says so. The next `BONUS_ROUND` value is added to the
                // total. For example, values 20, 0, 30 with `jackPots` 100 give totals 20, 120 and
                // 150.
                if (value == 0 && (i < eggValues.Count - 1 || isWonFicely))
                {
                    message.SelectedValue = jackPots.First();
                    totalWin = message.TotalWin = message.TotalWin + message.SelectedValue;
                    jackPots.RemoveAt(0);
                    message.SetValue("restoredEggIndex", heartsSelected.First());
                    heartsSelected.RemoveAt(0);
                }

                var selectionIndex = selectedPlace[i];
                message.SelectionArgs = new CustomSelectionEventArgs(selectionIndex, _carrotBtnId[selectionIndex]);
                // This overwrites the shared context each time, so it ends up holding the index of
                // the last replayed pick.
                SetPreviousSelectionIndex(_roundMessageContext, selectedPlace[i]);
                messages.Add(message);
            }

            var last = messages.LastOrDefault();
            // A trailing zero pick whose egg round is not recorded becomes `FirstRoundWin`, so the
            // replay moves on into round 2.
            if (last != null && !isWonFicely && last.SelectedValue == 0)
            {
                last.Result = MessageResult.FirstRoundWin;
            }

            // One extra selection is needed because OnRoundReady decrements before it checks.
            // Example: 3 picks left gives 4, which becomes 3 after the first call. With no pick to
            // replay there is no such call, and the round starts as a new one.
            _roundSelections = messages.Count > 0 ? picks + 1 : picks;
            // The context is flagged as restoring only when there are picks to replay.
            _roundMessageContext.IsRestore = messages.Count > 0;
            messages.ForEach(x =>
            {
                x.IsRestore = true;
            });
            return messages;
        }

        /// <summary>
        /// Each ready event spends one selection and records the round's `SelectionInfo` the first
        /// time one appears. The round switches when selections run out, the last carrot was zero,
        /// or the bonus state is reached. The next queued pick is then sent.
        /// </summary>
        protected override void OnRoundReady(Object sender, RoundReadyEventArgs e)
        {
            _currentRoundIndex = e.RoundIndex;
            _roundSelections--;

            if (!_context.ContainsKey(_currentRoundIndex) && e.RoundContext != null)
            {
                var sel = (e.RoundContext.GetPropertyValue("SelectionInfo")) as SelectionInfo;
                if (sel != null)
                {
                    _context.Add(_currentRoundIndex, sel);
                }
            }

            // For example, a round 1 count of 1 becomes 0 on the next ready event, so that event
            // moves to the next round.
            if (_roundSelections <= 0 || _roundMessageContext.Result == MessageResult.FirstRoundWin || BonusGameState == BonusState.Bonus)
            {
                ClearMessagesQuery();
                _currentRoundIndex = GetNextRound(_currentRoundIndex);
                _roundSelections = GetSelections(_currentRoundIndex);

                if (_context.ContainsKey(_currentRoundIndex))
                {
                    var selection = _context[_currentRoundIndex];
                    if (selection.IsRestored)
                    {
                        _roundMessageContext.SetValue("SelectionInfo", selection);
                    }
                }
                // The pick told is the round's own: the next round's buttons take none of it.
                _roundMessageContext.SelectionArgs = null;
                ((MiniGameOld)MiniGameEngine).GoToRound(_currentRoundIndex, _roundMessageContext);
            }

            // Queued picks are sent one at a time, each only after a round reports ready.
            var message = Queue.Proceed();
            if (message != null)
            {
                SendSelectionRequestAsync(message.Index);
            }
        }

        /// <summary>
        /// The config is located by fixed child positions, and `ElementAt` throws if the XML has
        /// fewer elements. In round 1, the first property of one data node is replaced with
        /// `Touchable` set to False. In round 2, the first finish action is replaced by a 3000 ms
        /// count from 0 to `{SelectedValue}` on `{currentSelectedId}.valuetext`.
        /// </summary>
        protected override void FixConfig(MiniGameConfiguration gameConfig)
        {            
            var playState = gameConfig.Rounds.ElementAt(1);
            var linkState = playState.ExecuteSection.Elements("linkedState").ElementAt(2);
            var parallelData = linkState.Element("paralleldata").Elements("data").ElementAt(3);
            var technicalProperty = parallelData.Element("properties");

            var deprecatedProperty = technicalProperty.Element("property");
            technicalProperty.Remove(deprecatedProperty);

            var property = new XmlNode("property");
            property.AddAtrribute("name", "Touchable");
            property.AddAtrribute("value", "False");
            technicalProperty.InsertChild(property, 0);

            var winState = gameConfig.Rounds.ElementAt(2);            
            var finishState = winState.ExecuteSection.Elements("linkedState").ElementAt(1);
            var finishPartialData = finishState.Elements("paralleldata").ElementAt(2);
            var data = finishPartialData.Elements("data").ElementAt(0);

            finishPartialData.Remove(data);

            var incremetAction = new XmlNode("data");
            incremetAction.AddAtrribute("type", "IncrementAction");
            incremetAction.AddAtrribute("elementId", "{currentSelectedId}.valuetext");
            incremetAction.AddAtrribute("startValue", "0");
            incremetAction.AddAtrribute("endValue", "{SelectedValue}");
            incremetAction.AddAtrribute("duration", "3000");

            finishPartialData.InsertChild(incremetAction, 0);

            // Each call builds a new 500 ms empty action, so the two sections never share one
            // node.
            FixConfigSection(playState.ExecuteSection, GetEmptyXmlAction(), 4, 2);
            FixConfigSection(winState.ExecuteSection, GetEmptyXmlAction(), 2, 3);
        }

        private XmlNode GetEmptyXmlAction()
        {
            var emptyElement = new XmlNode("data");
            emptyElement.AddAtrribute("type", "EmptyAction");
            emptyElement.AddAtrribute("duration", "500");
            return emptyElement;
        }

        private void FixConfigSection(XmlNode executeSection, XmlNode emptyElement, int stateIndex, int dataIndex)
        {
            var playElemenet = executeSection.Elements("linkedState").ElementAt(stateIndex);
            var dataElement = playElemenet.Elements("paralleldata").ElementAt(dataIndex);
            dataElement.InsertChild(emptyElement, 0);
        }

        /// <summary>
        /// Bonus state always leads to round 3, round 2 returns to round 1, and any other round
        /// moves to the next index.
        /// </summary>
        private int GetNextRound(int currentRoundIndex)
        {
            if (BonusGameState == BonusState.Bonus) return 3;

            if (currentRoundIndex == 2)
            {
                return currentRoundIndex - 1;
            }

            return currentRoundIndex + 1;
        }

        /// <summary>
        /// Rounds other than 1 allow one selection, and round 1 allows the picks still left in the
        /// shared context.
        /// </summary>
        private int GetSelections(int currentRoundIndex)
        {
            if (currentRoundIndex != 1)
            {
                return 1;
            }

            return _roundMessageContext.Picks;
        }

        protected override void OnResponse(BonusLevelResponse response, int selection)
        {
            if (MiniGameEngine == null) return;

            // The state is updated before conversion, because `ConvertResponseToMessage` checks it
            // to decide whether to add the finish message.
            BonusGameState = response.GetBonusState();
            UpdateWinInfo(response);

            ((MiniGameOld)MiniGameEngine).ProceedMessage(ConvertResponseToMessage(response, selection));
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(BonusLevelResponse response, int localSelection)
        {
            var messages = new List<IRoundMessage>();

            _roundMessageContext.SelectedValue = (int)response.levelAmount;
            _roundMessageContext.TotalWin = (int)response.amount;

            switch (_currentRoundIndex)
            {
                // In round 1 the shared context itself is sent. A zero `levelAmount` marks
                // `FirstRoundWin`, which makes `OnRoundReady` switch to round 2, and one pick is
                // spent.
                case 1:
                    SetPreviousSelectionIndex(_roundMessageContext, localSelection);
                    _roundMessageContext.SelectionArgs = new CustomSelectionEventArgs(localSelection, _carrotBtnId[localSelection]);
                    _roundMessageContext.Result = _roundMessageContext.SelectedValue == 0 ? MessageResult.FirstRoundWin : MessageResult.Win;
                    _roundMessageContext.Picks -= 1;
                    messages.Add(_roundMessageContext);
                    break;
                // In round 2 a separate message is built, so the context's round 1 result and
                // picks stay as they are.
                case 2:
                    var message = new RoundMessageOld
                    {
                        TotalWin = _roundMessageContext.TotalWin,
                        Result = MessageResult.SecondRoundWin,
                        SelectedValue = _roundMessageContext.SelectedValue,
                        SelectionArgs = new CustomSelectionEventArgs(localSelection, _eggBtnId[localSelection])
                    };
                    if (!_wasJackPot)
                    {
                        _wasJackPot = response.jackpot > 0;
                    }
                    SetEggJackPotState(message, response.jackpot > 0, localSelection);
                    messages.Add(message);
                    break;
                default:
                    break;
            }

            if (BonusGameState == BonusState.Bonus)
            {
                var finishMessage = new RoundMessageOld
                {
                    Result = MessageResult.EndBonus
                };

                // The pick in this response is marked on round 1's selection, so it is excluded
                // from the unrevealed carrots.
                var carroteSelection = MiniGameEngine.GetSelectionInfo(1);
                if (_currentRoundIndex == 1)
                {
                    carroteSelection.Select(localSelection, _carrotBtnId[localSelection]);
                }

                var notSelectCarrots = response.icons;                
                // This removes entries from `response.icons` in place, highest index first, so
                // earlier removals don't shift later ones. For example, selections 2 and 5 remove
                // 5, then 2.
                foreach (var item in carroteSelection.AllSelectedIndex.OrderByDescending(x => x))
                {
                    notSelectCarrots.RemoveAt(item);
                }

                finishMessage.SetValue("NotSelectedCarrotId", carroteSelection.NotSelectedId);
                finishMessage.SetValue("NotSelectedCarrotValues", notSelectCarrots);
                SetCarrotState(finishMessage, notSelectCarrots);

                var notSelectEggs = response.values;
                // When the engine has no round 2 selection, the restored one is used; when neither
                // exists, every egg counts as unrevealed.
                var eggSelection = MiniGameEngine.GetSelectionInfo(2) ?? (_context.ContainsKey(2) ? _context[2] : null);
                if (_currentRoundIndex == 2)
                {
                    eggSelection.Select(localSelection, _eggBtnId[localSelection]);
                }                
                var notSelectedEggsIndex = eggSelection == null ? notSelectEggs.Select((x, i) => i).ToList() : eggSelection.NotSelectedIndex;
                var notSelectedEggsId = eggSelection == null ? _eggBtnId : eggSelection.NotSelectedId;

                if (eggSelection != null)
                {
                    foreach (var item in eggSelection.AllSelectedIndex.OrderByDescending(x => x))
                    {
                        notSelectEggs.RemoveAt(item);
                    }
                }

                finishMessage.SetValue("NotSelectedEggsId", notSelectedEggsId);
                finishMessage.SetValue("NotSelectedEggsValues", notSelectEggs);
                finishMessage.SetValue("NotSelectedEggsIndex", notSelectedEggsIndex);
                // This passes `!_wasJackPot`, so the highest remaining egg is shown as the chicken
                // only when no jackpot was won.
                SetEggLoseState(finishMessage, notSelectEggs, !_wasJackPot);
                messages.Add(finishMessage);

                // Final values go on the shared context, not on the finish message.
                var finishFormula = BonusHelper.GetFinishFormula(response.totalWin, response.totalbet);

                _roundMessageContext.SetValue("FinishFormula", finishFormula);
                _roundMessageContext.SetValue("TotalWinResult", response.totalWin.ToCommaSeparatedString());
                _roundMessageContext.SetValue("FihishState", _wasJackPot ? "win" : "lose");
                _roundMessageContext.SetValue("FinishSound", _wasJackPot ? "congratulations_chicken.ogg" : "congratulations.ogg");
            }

            return messages;
        }

        private void SetCarrotState(IRoundMessage message, IEnumerable<long> values)
        {
            // Produces one state per remaining carrot, in order: zero values become `dimmed_key`
            // and all others `dimmed_carrot`.
            var state = values.Select(x => x == 0 ? "dimmed_key" : "dimmed_carrot").ToList();
            message.SetValue("CarrotState", state);
        }

        private void SetEggJackPotState(IRoundMessage message, bool isJackPot, int localSelection)
        {
            message.SetValue("EggWinState", isJackPot ? "select_chicken" : "select_carrot");
            message.SetValue("HeartsWinState", isJackPot ? string.Format("select_egg{0}", localSelection) : "select_carrot");
        }

        /// <summary>
        /// For example, items 10, 50, 20 with the flag set give `dimmed_carrots`, `dimmed_chicken`,
        /// `dimmed_carrots`. Equal maxima all become chickens, and no items give an empty list.
        /// </summary>
        private void SetEggLoseState(IRoundMessage message, IEnumerable<int> items, bool hasJackPot)
        {
            var states = new List<string>();
            if (items.Any())
            {
                var eggItems = items.ToList();
                if (hasJackPot)
                {
                    var jackPot = eggItems.Max();
                    states = eggItems.Select(x => x == jackPot ? "dimmed_chicken" : "dimmed_carrots").ToList();
                }
                else
                {
                    states = eggItems.Select(x => "dimmed_carrots").ToList();
                }
            }

            message.SetValue("EggLoseState", states);
        }

        private void SetPreviousSelectionIndex(IRoundMessage message, int index)
        {
            message.SetValue("previousSelectedIndex", index);
        }
    }
}
