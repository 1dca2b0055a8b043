namespace Evtero.Layouts.Elements
{
    /// <summary>
    /// Places elements top to bottom in columns and starts a new column when the next element
    /// would pass the available height.
    /// </summary>
    public class VerticalFlowStrategy : TransposedStrategy
    {
        public VerticalFlowStrategy() : base(1, new HorizontalFlowStrategy())
        {
        }
    }
}
