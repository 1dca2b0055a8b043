namespace ZALVETIA.Machines.Slot.Slot.Slot200.Quests
{
    using Evtero.Scene.V3;

    /// <summary>
    /// Represents a structure which comprises of quest render objects.
    /// </summary>
    internal class QuestControls
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QuestControls"/> class.
        /// </summary>
        /// <param name="mainPrize">Main prize pool value render.</param>
        /// <param name="questInfo">Quest information render.</param>
        /// <param name="questPrize">Quest prize value render.</param>
        /// <param name="character">Character render.</param>
        public QuestControls(BitmapTextNode mainPrize, AbstractNode questInfo, BitmapTextNode questPrize, AbstractNode character)
        {
            this.MainPrize = mainPrize;
            this.QuestInfo = questInfo;
            this.QuestPrize = questPrize;
            this.Character = character;
        }

        /// <summary>
        /// Gets main prize render.
        /// </summary>
        public BitmapTextNode MainPrize { get; }

        /// <summary>
        /// Gets quest information render.
        /// </summary>
        public AbstractNode QuestInfo { get; }

        /// <summary>
        /// Gets character animation render.
        /// </summary>
        public AbstractNode Character { get; }

        /// <summary>
        /// Gets quest prize render.
        /// </summary>
        public BitmapTextNode QuestPrize { get; }
    }
}
