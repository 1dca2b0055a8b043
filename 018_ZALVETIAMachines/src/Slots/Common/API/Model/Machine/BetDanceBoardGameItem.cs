using System.Collections.Generic;

namespace Slots.Common.API.Model.Machine
{
    /// <summary>The dance board game of one bet as the server sends it: the chips on the board.</summary>
    public class BetDanceBoardGameItem
    {
        /// <summary>The bet whose board it is.</summary>
        public int BetId { get; set; }

        public List<ChipItem> ChipDanceBoardGameMessages { get; set; } = new List<ChipItem>();

        /// <summary>The feature a chip's throw started, while it is under way (a name invented as the dice's answer's;
        /// negative: none): a start restores it.</summary>
        public int FeatureIdToStart { get; set; } = -1;
    }

    /// <summary>One chip (character) of the dance board: its position on the board, whether it may step, and its turn.</summary>
    public class ChipItem
    {
        public int ChipId { get; set; }

        public int currentPosition;

        public bool availableStep;

        public int Priority { get; set; }
    }
}
