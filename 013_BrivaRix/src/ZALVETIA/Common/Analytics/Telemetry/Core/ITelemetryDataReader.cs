using System.Collections.Generic;

namespace ZALVETIA.Common.Analytics.Telemetry.Core
{
    /// <summary>
    /// The samples a telemetry provider took, oldest first.
    /// </summary>
    public interface ITelemetryDataReader
    {
        IEnumerable<object> GetHistoricalData();
    }
}
