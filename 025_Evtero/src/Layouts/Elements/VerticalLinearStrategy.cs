namespace Evtero.Layouts.Elements
{
    /// <summary>
    /// Places all elements in one column, top to bottom; the column is as wide as its widest
    /// element.
    /// </summary>
    public class VerticalLinearStrategy : TransposedStrategy
    {
        public VerticalLinearStrategy() : base(3, new HorizontalLinearStrategy())
        {
        }
    }
}
