namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// Slides the table one page on or back, over its swipe duration, when the control asks; the
    /// first and last pages stop it.
    /// </summary>
    public class SmoothScrollOneBehavior : IScrollControlsBehavior
    {
        private readonly ISmoothScrollOneNavigationControl _control;
        private SwipeTable _table;

        public SmoothScrollOneBehavior(ISmoothScrollOneNavigationControl control)
        {
            _control = control;
        }

        public void Attach(SwipeTable table)
        {
            _table = table;
            _control.ScrollToNext += () =>
            {
                if (_table.CurrentIndex < _table.PagesCount - 1)
                {
                    _table.CurrentIndex++;
                }
            };
            _control.ScrollToPrevious += () =>
            {
                if (_table.CurrentIndex > 0)
                {
                    _table.CurrentIndex--;
                }
            };
        }
    }
}
