namespace ZALVETIA.Machines.Slot.SlotCommon
{
    public class ScatterType
    {
        public bool IsTouchable { get; private set; }

        /// <summary>
        ///     Special flat properties.
        /// </summary>
        public string ScatterInfo { get; private set; }

        public int IconId { get; private set; }

        public string ConformationButton { get; private set; }

        /// <summary>
        /// The constructors chain from the most arguments to the fewest. Anything a shorter
        /// overload does not take stays null: ConformationButton in the three-argument form, and
        /// also ScatterInfo in the two-argument form.
        /// </summary>
        public ScatterType(bool isTouchable, int iconId, string scatterInfo, string conformationButton) : this(isTouchable, iconId, scatterInfo)
        {
            ConformationButton = conformationButton;
        }

        public ScatterType(bool isTouchable, int iconId, string scatterInfo) : this(isTouchable, iconId)
        {
            ScatterInfo = scatterInfo;
        }

        public ScatterType(bool isTouchable, int iconId)
        {
            IsTouchable = isTouchable;
            IconId = iconId;
        }

        /// <summary>A scatter game of one child only (115's builder names it so), with no icon of its own.</summary>
        public ScatterType(bool oneChildOnly)
        {
            OneChildOnly = oneChildOnly;
        }

        /// <summary>Whether the scatter game is limited to one child.</summary>
        public bool OneChildOnly { get; private set; }
    }
}
