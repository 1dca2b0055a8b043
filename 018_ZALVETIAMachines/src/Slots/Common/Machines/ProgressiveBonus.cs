namespace Slots.Common.Machines
{
    /// <summary>The progressive bonus a mini game is started for: the game it belongs to and its state (1 new, 2 restored room).</summary>
    public class ProgressiveBonus
    {
        public ProgressiveBonus(int gameId, int state)
        {
            GameId = gameId;
            State = state;
        }

        public int GameId { get; }

        public int State { get; }
    }
}
