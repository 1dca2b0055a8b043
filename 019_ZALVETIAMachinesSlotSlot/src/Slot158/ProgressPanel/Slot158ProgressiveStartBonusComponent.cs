/*
 * Starts the Slot158 progressive mini game through the Slot122 start-bonus flow, using a room id
 * that is tracked here. Initialize takes the room from the last spin result, which covers a
 * restored game. A StartBonusGame message replaces it and calls OnBonus.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
    using ZALVETIA.Machines.Slot.Slot.Slot122;
    
    using Slots.Common.Machines;
    using Slots.Common;

    internal class Slot158ProgressiveStartBonusComponent : Slot122StartBonusComponent, IListener<Slot158Events.StartBonusGame>
    {
        private int _bonusId;

        public override void Initialize()
        {
            base.Initialize();
            // A chosen room of zero or less is stored as 0.
            _bonusId = _responseWrapper.GameResponse.lastSpinResult.bonusChoosenRoom > 0 ? _responseWrapper.GameResponse.lastSpinResult.bonusChoosenRoom
                           : 0;
        }

        protected override MinigameStartParams GetStartParams(bool isRestored, int bonusId = -1)
        {
            // The bonusId parameter is ignored. The start round always comes from _bonusId.
            var resultParams = base.GetStartParams(isRestored, -1);
            resultParams.StartRound = _bonusId;
            // Room 0 gives bonus state 1, and any other room gives 2.
            var bonusState = _bonusId == 0 ? 1 : 2;
            resultParams.ProgressiveBonus = new ProgressiveBonus(_gameInfo.gameSubTypeId, bonusState);
            return resultParams;
        }

        public void Handle(Slot158Events.StartBonusGame message)
        {
            // The id is stored before OnBonus is called, so start params built during OnBonus use
            // the new room.
            _bonusId = message.BonusId;
            OnBonus();
        }
    }
}
