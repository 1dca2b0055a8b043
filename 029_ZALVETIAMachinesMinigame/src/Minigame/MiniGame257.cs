/*
 * Runs a bonus minigame that plays either a picks bonus or a wheel bonus and hands all response
 * handling to whichever one is current. The response's bonus level chooses the first bonus. That
 * bonus can later swap in a wheel bonus for a second round, or trigger free spins, which ends the
 * game once the next round is ready. A list of the 26 items not yet picked in round 0 is kept in
 * step with user picks and restore data, so idle animations only target unpicked items. The top
 * panel is hidden while the game runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Minigame.Minigame.MiniGame231;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231.Config;
using ZALVETIA.Machines.Slot.SlotCommon.Slot231.Slot231Events;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Messaging;
using Evtero.Ext.Utils;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231;

namespace ZALVETIA.Machines.Minigame.Minigame
{
    public class MiniGame257 : MiniGamePluginWithIdleTimer<Slot231BonusResponse, Slot231Config>
    {
        /// <summary>
        /// Bet value from the start parameters, passed to every bonus this class creates.
        /// </summary>
        private readonly double _bet;
        private const int PickBonusId = 0;
        private const int WheelBonusId = 1;
        private const int ItemsCount = 26;

        /// <summary>
        /// Bonus that currently handles messages; it is assigned in InitializeStartMessage,
        /// CreateRestoreMessages and CreateSecondRoundStartMessage.
        /// </summary>
        private ISeparatedMiniGame231<Slot231BonusResponse> _currentBonus;
        /// <summary>
        /// Set by OnStartFreeSpins; OnRoundReady checks it to end the minigame after the current
        /// round settles.
        /// </summary>
        private bool _endGame;

        private List<Slot231BonusPrizeMessage> _prizes;
        /// <summary>
        /// Starts as 0..25 in order; items are removed as they are picked in the first round.
        /// </summary>
        private List<int> _notPickedItemsList;

        public MiniGame257(IGameService gameService, MinigameStartParams startParams, SlotsGame game, int miniGameId = 257) : base(miniGameId, gameService,
            startParams, ItemsCount, game)
        {
            _bet = startParams.Bet.Value;
            _notPickedItemsList = new List<int>(Enumerable.Range(0, ItemsCount));
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // The round is paused before the pick is recorded and passed on to the base handling.
            MiniGameEngine.CurrentRound.Pause();

            // Only first-round picks are tracked, and the Contains check makes a repeated pick of
            // the same item a no-op.
            if (MiniGameEngine.CurrentRoundIndex == 0 && _notPickedItemsList.Contains(e.Index))
            {
                var itemIndex = _notPickedItemsList.IndexOf(e.Index);

                _notPickedItemsList.RemoveAt(itemIndex);
            }

            base.OnUserSelection(sender, e);
        }

        protected override void CreateCore(Slot231BonusResponse startGameMessage, MiniGameConfiguration gameConfig,
            int initialRoundId = 0)
        {
            base.CreateCore(startGameMessage, gameConfig, initialRoundId);

            // Relies on _currentBonus having been set by InitializeStartMessage or
            // CreateRestoreMessages beforehand; otherwise this call has no bonus to initialise.
            _currentBonus.Initialize(startGameMessage, Scene);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, Slot231BonusResponse response)
        {
            _prizes = ReadPrizeMessages(response);
            _currentBonus = CreateBonus(response);

            _currentBonus.InitializeStartMessage(initMessage, response);
        }

        protected override INextRoundMessage CreateRestoreMessages(Slot231BonusResponse response)
        {
            _prizes = ReadPrizeMessages(response);
            _currentBonus = CreateBonus(response);

            // Item indexes already picked before the restore; null when the response has none,
            // which the null-conditional below skips.
            var farAwayItemIndexes = response.GetAdditionalValueList<int>("USER_CHOISE_IN_NEW_LEWEL");

            // Removing by position only equals removing by value because the list is still the
            // ordered 0..25 and removals go from highest to lowest. For example, with picks 3 and
            // 7, removing position 7 first leaves item 3 still at position 3. Distinct stops a
            // repeated index from removing a second, different item.
            farAwayItemIndexes?
                .OrderByDescending(i => i)
                .Distinct()
                .ToList()
                .ForEach(i =>
                {
                    _notPickedItemsList.RemoveAt(i);
                });

            return _currentBonus.CreateRestoreMessages(response);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(Slot231BonusResponse response, int localSelection)
        {
            return _currentBonus.ConvertResponseToMessage(response, localSelection);
        }

        private ISeparatedMiniGame231<Slot231BonusResponse> CreateBonus(Slot231BonusResponse response)
        {
            // A bonus level of 0 gives the picks bonus; any other level gives the wheel.
            return SubscribeBonusGame(IsPicksBonus(response) ? CreatePicksBonus() : CreateWheelBonus());
        }

        private List<Slot231BonusPrizeMessage> ReadPrizeMessages(Slot231BonusResponse response)
        {
            // A fresh copy of the response's prize messages, which is then shared by reference
            // with the bonus built from it.
            return new List<Slot231BonusPrizeMessage>(response.bonusPrizeMessages);
        }

        private ISeparatedMiniGame231<Slot231BonusResponse> CreatePicksBonus()
        {
            return new MiniGame231Picks(_bet, MiniGameEngine, RestoreMessages, ResourceManager, _prizes);
        }

        private ISeparatedMiniGame231<Slot231BonusResponse> CreateWheelBonus()
        {
            return new MiniGame231Wheel(_bet, CustomConfig, MiniGameEngine, RestoreMessages, ResourceManager, _prizes);
        }

        private NextRoundMessage CreateSecondRoundStartMessage(Slot231BonusResponse response)
        {
            // Called through the bonus's OnStartNextRound event; the new wheel bonus gets the same
            // handlers, so it can also start free spins.
            _currentBonus = SubscribeBonusGame(CreateWheelBonus());

            var roundMessage = new RoundMessage(MessageResult.Win);

            _currentBonus.InitializeStartMessage(roundMessage, response);

            // Round id 1 marks the wheel as the next round.
            return new NextRoundMessage(WheelBonusId, roundMessage);
        }

        private ISeparatedMiniGame231<Slot231BonusResponse> SubscribeBonusGame(ISeparatedMiniGame231<Slot231BonusResponse> bonusGame)
        {
            bonusGame.OnStartFreeSpins += OnStartFreeSpins;
            bonusGame.OnStartNextRound += CreateSecondRoundStartMessage;

            return bonusGame;
        }

        public override void Start()
        {
            base.Start();
            // Sent without awaiting; Stop sends the matching message to show the panel again.
            EventAggregator.SendMessageAsync(new TopPanelVisible(false));
        }

        public override void Stop()
        {
            base.Stop();
            EventAggregator.SendMessageAsync(new TopPanelVisible(true));
        }

        protected override void OnRoundReady(object sender, RoundReadyEventArgs e)
        {
            base.OnRoundReady(sender, e);
            if (_endGame)
            {
                OnMiniGameEnded(this, new GameMessage());
            }
        }

        private void OnStartFreeSpins(int freeSpinsMode, int freeSpinsCount, int currentProgress)
        {
            // Pending messages are stopped and cleared before the bonus finish is sent, so queued
            // round messages no longer play after free spins begin.
            StopMessagesQueue(true);
            ClearMessagesQuery();
            EventAggregator.SendMessage(new BonusFinish(freeSpinsMode, freeSpinsCount, currentProgress));
            _endGame = true;
        }

        private bool IsPicksBonus(Slot231BonusResponse response)
        {
            return response.bonusLevel == PickBonusId;
        }

        protected override void ProceedIdleMessage()
        {
            // Nothing is animated once every item is picked or while the engine is busy, which
            // also keeps the random draw below from running on an empty list.
            if (_notPickedItemsList.Count == 0 || MiniGameEngine.IsBusy)
                return;

            var msg = new RoundMessage(MessageResult.Nothing)
            {
                Result = MessageResult.IdleReelAnimation
            };

            msg.SetValue("IdleId", GetNotPickedItemIndex());
            msg.Picks = _notSelectedItems.Count;

            MiniGameEngine.ProceedMessage(msg, false);
        }

        private int GetNotPickedItemIndex()
        {
            // Picks a random position in the unpicked list and returns the item id stored there,
            // not the position.
            var index = RandomUtils.Next(0, _notPickedItemsList.Count);

            return _notPickedItemsList[index];
        }
    }
}
