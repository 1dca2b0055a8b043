using System;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// Several controls behaviours on one table, and the table's current page for those who
    /// follow it.
    /// </summary>
    public class ScrollControlsBehaviorAggregator : IScrollControlsBehavior, IDisposable
    {
        private readonly IScrollControlsBehavior[] _behaviors;
        private SwipeTable _table;

        public ScrollControlsBehaviorAggregator(params IScrollControlsBehavior[] behaviors)
        {
            _behaviors = behaviors;
        }

        public event Action<int> CurrentPageIndexChanged;

        public void Attach(SwipeTable table)
        {
            foreach (IScrollControlsBehavior behavior in _behaviors)
            {
                behavior.Attach(table);
            }
            _table = table;
            table.CurrentIndexChanged += OnCurrentIndexChanged;
        }

        /// <summary>
        /// Stops following the table's page and disposes the behaviours that hold anything.
        /// </summary>
        public void Dispose()
        {
            if (_table != null)
            {
                _table.CurrentIndexChanged -= OnCurrentIndexChanged;
                _table = null;
            }
            foreach (IDisposable behavior in System.Linq.Enumerable.OfType<IDisposable>(_behaviors))
            {
                behavior.Dispose();
            }
        }

        private void OnCurrentIndexChanged(int index) => CurrentPageIndexChanged?.Invoke(index);
    }
}
