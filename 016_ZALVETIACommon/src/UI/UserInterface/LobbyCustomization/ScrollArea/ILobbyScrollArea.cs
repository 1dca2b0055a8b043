namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.ScrollArea
{
    /// <summary>
    /// A scrolling row of the lobby's machines.
    /// </summary>
    public interface ILobbyScrollArea
    {
        /// <summary>
        /// Scrolls the row to the machine's holder (Game{slotId}); nothing where the row has none.
        /// </summary>
        void ScrollToMachine(int slotId);
    }

    /// <summary>
    /// The all-slots row, scrolled a page of machines at a time.
    /// </summary>
    public interface IScrollAreaWithPagination : ILobbyScrollArea
    {
    }

    /// <summary>
    /// A machine that came into view in a lobby row.
    /// </summary>
    public class SlotViewedModel
    {
        public SlotViewedModel(int slotId, string rowId)
        {
            SlotId = slotId;
            RowId = rowId;
        }

        public int SlotId { get; }

        /// <summary>
        /// The id of the row's content holder.
        /// </summary>
        public string RowId { get; }
    }
}
