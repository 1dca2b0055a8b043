namespace Slots.Common.API.Model.Machine
{
    /// <summary>A spin's board game state (machine 200): whether a step is left to play and the token's field (from 1).</summary>
    public class MonopolyFeature
    {
        public bool availableStep;
        public int currentPosition;
    }
}
