using System;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.GroupByYear
{
    /// <summary>
    /// Tells which year the years' table has moved to, unless paused (while the showroom swaps
    /// its group containers).
    /// </summary>
    public class GroupNavigationBehavior : IScrollControlsBehavior, IDisposable
    {
        private SwipeTable _table;

        public event Action<int> YearChanged;

        public bool IsPaused { get; set; }

        public void Attach(SwipeTable table)
        {
            _table = table;
            table.CurrentIndexChanged += OnCurrentIndexChanged;
        }

        public void Dispose()
        {
            if (_table != null)
            {
                _table.CurrentIndexChanged -= OnCurrentIndexChanged;
                _table = null;
            }
        }

        private void OnCurrentIndexChanged(int index)
        {
            if (!IsPaused)
            {
                YearChanged?.Invoke(index);
            }
        }
    }
}
