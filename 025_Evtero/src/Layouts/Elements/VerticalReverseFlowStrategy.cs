namespace Evtero.Layouts.Elements
{
    /// <summary>
    /// The column-wise twin of HorizontalReverseFlowStrategy.
    /// </summary>
    public class VerticalReverseFlowStrategy : TransposedStrategy
    {
        public VerticalReverseFlowStrategy() : base(5, new HorizontalReverseFlowStrategy())
        {
        }
    }
}
