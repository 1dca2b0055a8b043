using System;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// Next and previous buttons that move the table one page, each enabled while there is a page
    /// on its side. While paused the buttons move nothing and their states are left as they are
    /// (an owner that forced them off keeps them off).
    /// </summary>
    public class RewindOneNavigationBehavior : IScrollControlsBehavior, IDisposable
    {
        private readonly IRewindOneNavigationControl _control;
        private readonly int _pagesCount;
        private SwipeTable _table;

        public RewindOneNavigationBehavior(IRewindOneNavigationControl control, int pagesCount)
        {
            _control = control;
            _pagesCount = pagesCount;
        }

        public bool IsPaused { get; set; }

        public void Attach(SwipeTable table)
        {
            _table = table;
            _control.NextClicked += OnNextClicked;
            _control.PreviousClicked += OnPreviousClicked;
            table.CurrentIndexChanged += UpdateButtons;
            UpdateButtons(table.CurrentIndex);
        }

        public void Dispose()
        {
            if (_table == null)
            {
                return;
            }
            _control.NextClicked -= OnNextClicked;
            _control.PreviousClicked -= OnPreviousClicked;
            _table.CurrentIndexChanged -= UpdateButtons;
            _table = null;
        }

        private void OnNextClicked()
        {
            if (!IsPaused && _table.CurrentIndex < _pagesCount - 1)
            {
                _table.CurrentIndex++;
            }
        }

        private void OnPreviousClicked()
        {
            if (!IsPaused && _table.CurrentIndex > 0)
            {
                _table.CurrentIndex--;
            }
        }

        private void UpdateButtons(int index)
        {
            if (IsPaused)
            {
                return;
            }
            _control.SetNextState(index < _pagesCount - 1);
            _control.SetPreviousState(index > 0);
        }
    }
}
