namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// A screen whose shown page (the infinity challenge map's location) a swipe table's
    /// navigation moves. Written as a named type only: no member of it is called.
    /// </summary>
    public interface IChangeIndexNavigationControl
    {
    }
}
