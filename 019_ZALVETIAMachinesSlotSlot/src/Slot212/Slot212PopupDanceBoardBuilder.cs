/*
 * Creates the dance-board popup and its controller from a bet model. It builds the board map,
 * writes jackpot amounts onto the featured prize points, makes one character controller per chip
 * message, and hooks a path reset to the board's "opened" event. The controller receives the
 * config, popup, map, characters, service facade, event aggregator and a scatter request builder
 * made from the bet manager and sub-game id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.Scatter;
using ZALVETIA.Machines.Slot.Slot.Slot212.DanceBoard;
using Evtero.Scene.V3;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using ControlNode = Evtero.Scene.V3.ControlNode;
using IMachineServiceFacade = ZALVETIA.Machines.Shared.ServiceFacade.IMachineServiceFacade;

namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    public class Slot212PopupDanceBoardBuilder : IDanceBoardBuilder<BetDanceBoardGameItem>
    {
        private readonly SlotUiControlFactory _controlFactory;
        private readonly IEventAggregator _eventAggregator;
        private readonly IDanceBoardConfig _boardConfig;
        private readonly IMachineServiceFacade _serviceFacade;
        private readonly GameFeatureManager _betManager;
        private readonly int _subGameId;
        private readonly IJackpotDataProvider _jackpotDataProvider;

        public Slot212PopupDanceBoardBuilder(SlotUiControlFactory controlFactory, IEventAggregator eventAggregator, IDanceBoardConfig boardConfig, IMachineServiceFacade serviceFacade, GameFeatureManager betManager, int subGameId, IJackpotDataProvider jackpotDataProvider)
        {
            _controlFactory = controlFactory;
            _eventAggregator = eventAggregator;
            _boardConfig = boardConfig;
            _serviceFacade = serviceFacade;
            _betManager = betManager;
            _subGameId = subGameId;
            _jackpotDataProvider = jackpotDataProvider;
        }

        public async Task<IDanceBoardController<BetDanceBoardGameItem>> BuildAsync(BetDanceBoardGameItem model)
        {
            // The popup has to be created and initialized first, since the map, the prize labels
            // and the character nodes are all read from it.
            var popup = await _controlFactory.CreateAndInitializeAsync<Slot212DanceBoardPopup>();
            var map = new DanceBoardMapBuilder(popup.Board, _boardConfig).Build();

            var movingPoints = _boardConfig.FeaturedFeatureTypes;
            // Positions pair up: entry i of FeaturedFeatureTypes gets the amount of jackpot id i,
            // so with [a, b] feature type a shows jackpot 0's amount and b shows jackpot 1's.
            for (var index = 0; index < movingPoints.Count; index++)
            {
                popup.SetPrizeWinAmount(movingPoints[index], _jackpotDataProvider.GetJackpotItemById(index).WinAmount);
            }

            var characters = new List<IDanceBoardCharacterController>();

            // A single move-sound node is shared by every character.
            var moveSound = popup.Board.FindById<ControlNode>("move_sound");
            foreach (var bonusGameMessage in model.ChipDanceBoardGameMessages)
            {
                // Each chip id must be a valid key or index into popup.Characters, and each
                // character starts at the position given in its message.
                var characterNode = popup.Characters[bonusGameMessage.ChipId];
                var lightCircle = characterNode.FindById<ControlNode>("light_circle");

                var character = new Slot212DanceBoardCharacterController(
                    bonusGameMessage.ChipId,
                    characterNode,
                    map,
                    _boardConfig,
                    popup,
                    bonusGameMessage.currentPosition,
                    lightCircle,
                    moveSound,
                    500);

                character.CurrentPosition.IsUpgraded = true;

                characters.Add(character);
            }

            // Each time the board raises "opened", this filter resets the map's path.
            popup.Board.EventFilters.Add(new EventFilterByEventName("opened", map.ResetPath));

            return new Slot212DanceBoardController(
                _boardConfig,
                popup,
                map,
                characters,
                _serviceFacade,
                _eventAggregator,
                new ScatterRequestParamsBuilder(_betManager, _subGameId));
        }
    }
}
