namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// What moves a swipe table from page to page (buttons, a page state machine) and follows the
    /// page it shows; the table hands itself over once its pages are made.
    /// </summary>
    public interface IScrollControlsBehavior
    {
        void Attach(SwipeTable table);
    }
}
