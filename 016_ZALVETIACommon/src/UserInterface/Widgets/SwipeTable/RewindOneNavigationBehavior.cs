namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// Next and previous buttons that move the table one page, each enabled while there is a page
    /// on its side.
    /// </summary>
    public class RewindOneNavigationBehavior : IScrollControlsBehavior
    {
        private readonly IRewindOneNavigationControl _control;
        private readonly int _pagesCount;
        private SwipeTable _table;

        public RewindOneNavigationBehavior(IRewindOneNavigationControl control, int pagesCount)
        {
            _control = control;
            _pagesCount = pagesCount;
        }

        public void Attach(SwipeTable table)
        {
            _table = table;
            _control.NextClicked += () =>
            {
                if (_table.CurrentIndex < _pagesCount - 1)
                {
                    _table.CurrentIndex++;
                }
            };
            _control.PreviousClicked += () =>
            {
                if (_table.CurrentIndex > 0)
                {
                    _table.CurrentIndex--;
                }
            };
            table.CurrentIndexChanged += UpdateButtons;
            UpdateButtons(table.CurrentIndex);
        }

        private void UpdateButtons(int index)
        {
            _control.SetNextState(index < _pagesCount - 1);
            _control.SetPreviousState(index > 0);
        }
    }
}
