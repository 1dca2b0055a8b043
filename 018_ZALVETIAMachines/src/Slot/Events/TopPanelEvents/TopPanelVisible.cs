namespace ZALVETIA.Machines.Slot.Events.TopPanelEvents
{
    /// <summary>Shows (true) or hides (false) the top panel; a bonus hides it while it plays.</summary>
    public class TopPanelVisible
    {
        public TopPanelVisible(bool visible)
        {
            Visible = visible;
        }

        public bool Visible { get; }
    }
}
