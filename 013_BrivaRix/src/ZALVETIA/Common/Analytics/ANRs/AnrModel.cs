using System;

namespace ZALVETIA.Common.Analytics.ANRs
{
    /// <summary>
    /// One freeze of the main thread: when it was seen, when the thread last answered, and the
    /// client's log at that moment.
    /// </summary>
    public class AnrModel
    {
        public string Id { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// The freeze's number in the session that saw it, from 1.
        /// </summary>
        public int OrdinalNumber { get; set; }

        public DateTime OccuredTime { get; set; }

        public DateTime LastResponseTime { get; set; }

        public string ClientLog { get; set; }

        public string GetId() => Id;
    }
}
