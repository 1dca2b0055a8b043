using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.Analytics.Telemetry.Core;

namespace ZALVETIA.Common.Analytics.Telemetry
{
    /// <summary>
    /// Takes a sample of its kind when collected, keeps the last ones for a dump, and hands the
    /// former sample to the next (to tell growth).
    /// </summary>
    public abstract class TelemetryInfoProviderBase<T> : ITelemetryDataController, ITelemetryDataReader where T : class
    {
        private const int HistorySize = 10;
        private readonly Queue<T> _history = new Queue<T>();

        public bool IsEnabled { get; protected set; }

        protected T PreviousData { get; private set; }

        protected abstract T GetData();

        public void CollectData()
        {
            if (!IsEnabled)
            {
                return;
            }

            var data = GetData();
            lock (_history)
            {
                _history.Enqueue(data);
                if (_history.Count > HistorySize)
                {
                    _history.Dequeue();
                }
            }

            PreviousData = data;
        }

        public IEnumerable<object> GetHistoricalData()
        {
            lock (_history)
            {
                return _history.ToList();
            }
        }
    }
}
