using System;

namespace ZALVETIA.Common.UserInterface.Widgets.SwipeTable
{
    /// <summary>
    /// Several controls behaviours on one table, and the table's current page for those who
    /// follow it.
    /// </summary>
    public class ScrollControlsBehaviorAggregator : IScrollControlsBehavior
    {
        private readonly IScrollControlsBehavior[] _behaviors;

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
            table.CurrentIndexChanged += index => CurrentPageIndexChanged?.Invoke(index);
        }
    }
}
