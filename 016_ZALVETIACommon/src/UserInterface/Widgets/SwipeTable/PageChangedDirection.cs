namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// The way a swipe table turned its page.
    /// </summary>
    public enum PageChangedDirection
    {
        Next,
        Previous,
        Prev = Previous,
        Right = Next,
        Left = Previous,
        Increase = Next,
        Decrease = Previous
    }
}
