/*
 * Runs a two-stage bonus. The bonusLevel of each start or restore response picks either a picks
 * game or a wheel game, and that choice is stored as _currentBonus; every later response
 * conversion is handed to it. Both stages get the same bet, engine, restore list, resource manager
 * and prize list. When the picks stage asks for the next round, the wheel replaces it. When either
 * stage raises its free-spins event, the message queue is stopped and cleared, BonusFinish is
 * sent, and the minigame ends on the next round-ready callback.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Minigame.MiniGamePluginV3;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot231.Config;
using ZALVETIA.Machines.Slot.SlotCommon.Slot231.Slot231Events;
using MinigameEngine.Core.Messaging;
using MinigameEngine.Infrastructure;
using MinigameEngine.Infrastructure.Configuration;
using MinigameEngine.Infrastructure.Interface;
using MinigameEngine.Infrastructure.Messaging;
using Slots.Common.Machines;
using Slots.Common;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Slot.Events.TopPanelEvents;

namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame231
{
    public class MiniGame231 : MiniGamePluginV3<Slot231BonusResponse, Slot231Config>
    {
        private readonly double _bet;

        /// <summary>
        /// Replaced whenever a start or restore message is built, or when the picks stage hands
        /// over to the wheel; every call that forwards to it expects it to be non-null.
        /// </summary>
        private ISeparatedMiniGame231<Slot231BonusResponse> _currentBonus;
        /// <summary>
        /// Set only by OnStartFreeSpins; OnRoundReady reads it so the minigame ends after the
        /// current round settles rather than at once.
        /// </summary>
        private bool _endGame;
        private List<Slot231BonusPrizeMessage> _prizes;
        private const int PickBonusId = 0;
        private const int WheelBonusId = 1;
        public MiniGame231(IGameService gameService, MinigameStartParams startParams, SlotsGame game) : 
            base(startParams.GameId, startParams.SubGameId, gameService, startParams, game)
        {
            _bet = startParams.Bet.Value;
        }

        protected override void OnUserSelection(object sender, SelectionEventArgs e)
        {
            // The round is paused before the base class handles the pick, so it does not advance
            // while the selection is processed.
            MiniGameEngine.CurrentRound.Pause();
            base.OnUserSelection(sender, e);
        }

        protected override void CreateCore(Slot231BonusResponse startGameMessage, MiniGameConfiguration gameConfig, int initialRoundId = 0)
        {
            base.CreateCore(startGameMessage, gameConfig, initialRoundId);
            // _currentBonus must already be assigned here, otherwise this call throws; only
            // InitializeStartMessage, CreateRestoreMessages and CreateSecondRoundStartMessage
            // assign it.
            _currentBonus.Initialize(startGameMessage, Scene);
        }

        protected override void InitializeStartMessage(IRoundMessage initMessage, Slot231BonusResponse response)
        {
            // Prizes are read before the bonus is created because the bonus constructors take the
            // _prizes list.
            _prizes = ReadPrizeMessages(response);
            _currentBonus = CreateBonus(response);
            _currentBonus.InitializeStartMessage(initMessage, response);
        }

        protected override INextRoundMessage CreateRestoreMessages(Slot231BonusResponse response)
        {
            _prizes = ReadPrizeMessages(response);
            _currentBonus = CreateBonus(response);
            return _currentBonus.CreateRestoreMessages(response);
        }

        protected override IEnumerable<IMessageCore> ConvertResponseToMessage(Slot231BonusResponse response, int localSelection)
        {
            return _currentBonus.ConvertResponseToMessage(response, localSelection);
        }
        private ISeparatedMiniGame231<Slot231BonusResponse> CreateBonus(Slot231BonusResponse response)
        {
            // bonusLevel 0 gives the picks game; any other value, for example 1 or 2, gives the
            // wheel.
            var bonusGame = IsPicksBonus(response) ? CreatePicksBonus() : CreateWheelBonus();
            return SubscribeBonusGame(bonusGame);
        }

        private List<Slot231BonusPrizeMessage> ReadPrizeMessages(Slot231BonusResponse response)
        {
            // Copies the response array into a new list, which is then shared by reference with
            // whichever bonus is built next.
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
            // Handler for the picks stage's next-round event: the wheel becomes the current bonus
            // and is subscribed, so its free-spins event also ends the minigame.
            _currentBonus = SubscribeBonusGame(CreateWheelBonus());
            var roundMessage = new RoundMessage(MessageResult.Welcome);
            _currentBonus.InitializeStartMessage(roundMessage, response);
            // The round id WheelBonusId (1) marks this as the wheel round, following the picks
            // round.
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
            // The top panel is hidden after the base start; Stop shows it again, and both messages
            // are sent without waiting.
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
                OnMiniGameEnded(this, new GameMessage());
        }

        private void OnStartFreeSpins(int freeSpinsMode, int freeSpinsCount, int currentProgress)
        {
            // The queue is stopped and emptied before BonusFinish is sent, so no queued round
            // messages play after the hand-off to free spins.
            StopMessagesQueue(true);
            ClearMessagesQuery();
            EventAggregator.SendMessage(new BonusFinish(freeSpinsMode, freeSpinsCount, currentProgress));

            _endGame = true;
        }

        private bool IsPicksBonus(Slot231BonusResponse response)
        {
            return response.bonusLevel == PickBonusId;
        }
    }
}
