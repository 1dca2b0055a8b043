/*
 * Keeps the board state: the field list, the zero-based current position and whether a step is
 * available. This state is loaded from the spin response at initialization and again on each
 * start-game response. DiceWinValue stores a collect response and turns its card id into a step
 * count from the current position, wrapping around a 16-field board. SetCurrentPosAfterDrop then
 * commits that target and picks the winning field. The two calls must come in that order, because
 * the second reads the target saved by the first.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.BoardGame;
using ZALVETIA.Machines.Slot.SlotMarket;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using XLog;
using StartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Slot.Slot.Slot200.Monopoly
{
    public class Slot200ModelRequestHelperComponent : BaseSlotMarketRequestHelperComponent, IBoardGameCollectStatusProvider
    {
        private static readonly Logger Log = LogManager.Default.GetLogger<Slot200ModelRequestHelperComponent>();
        public List<BoardGameMessage> FieldList { get; private set; }

        public bool AvaliableStep { get; private set; }

        public int CurrentPos { get; private set; }

        public BoardGameMessage CurrentWin { get; private set; }

        public CollectResponse LastCollectResponse { get; protected set; }
        
        /// <summary>
        /// Highest zero-based field index, so the board has 16 fields, numbered 0 to 15.
        /// </summary>
        const int MaxPos = 15;
        private int _newPos;

        /// <summary>
        /// The board counts as collected exactly when no step is available.
        /// </summary>
        public bool IsCollected => !AvaliableStep;
        
        public Slot200ModelRequestHelperComponent() : base(Log)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
            SetResponseResult(LastStartGame.SpinResponse);
        }

        public override bool IsEnoughGemsToBuyCard(int gemsCount)
        {
            throw new System.NotImplementedException();
        }

        protected override void OnStartGameReceived(StartGameResponse startGame)
        {
            SetResponseResult(startGame.SpinResponse);
        }

        private void SetResponseResult(SpinResponse response)
        {
            var bookFeature = response.GetBookFeature();
            // Only the first page's board messages are used, and their order is the field order.
            FieldList = bookFeature.pages[0].boardGameMessage;
            
            var monopoly = response.GetMonopolyFeature();
            AvaliableStep = monopoly.availableStep;
            // The response position is one-based; it is stored zero-based so it can index
            // FieldList.
            CurrentPos = monopoly.currentPosition - 1;
        }

        public int DiceWinValue(FarmCollectResponse result)
        {
            LastCollectResponse = result;

            // Card ids are one-based like positions, so card 3 becomes field 2.
            _newPos = result.CardMessage.CardId - 1;
            // When the new position equals the current one, neither branch runs and the result
            // stays 1.
            var winValue = 1;
            if (_newPos > CurrentPos)
            {
                winValue = _newPos - CurrentPos;
            }
            else if(_newPos < CurrentPos)
            {
                // Wraps past the last field: from 13 to 2 gives (15 - 13) + 2 + 1 = 5 steps,
                // through 14, 15, 0, 1 and 2.
                winValue = (MaxPos - CurrentPos) + _newPos + 1;
            }

            return winValue;
        }
        
        public void SetCurrentPosAfterDrop()
        {
            // Reads the target saved by the last DiceWinValue call, so it must not run before one.
            CurrentWin = FieldList[_newPos];
            CurrentPos = _newPos;
        }
    }
}
