namespace Slots.Common.API.Model.Collectibles
{
    /// <summary>
    /// A collectibles chest: its type, rareness and the cards it holds.
    /// </summary>
    public class ChestInfo
    {
        public int TypeId { get; set; }

        public string Name { get; set; }

        public int Rareness { get; set; }

        /// <summary>
        /// The cards the chest gives.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// The cards the chest gives with its bonus cards.
        /// </summary>
        public int TotalCount { get; set; }

        public int AceCardCount { get; set; }
    }
}
