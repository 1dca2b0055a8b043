namespace Slots.Common.API.Model.Machine
{
    /// <summary>
    /// A board game's field as the server tells it (machine 200's board): its card id (the fields count from 1), what
    /// it pays (COINS_MULTIPLIER, QUEST, ...) and its value (the multiplier of the total bet, or the quest's id).
    /// </summary>
    public class BoardGameMessage
    {
        public int CardId;
        public string PrizeType;
        public double PrizeValue;
    }
}
