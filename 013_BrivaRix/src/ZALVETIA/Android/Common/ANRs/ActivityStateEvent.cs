using System;

namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// The activity entered a lifecycle state at a time.
    /// </summary>
    internal class ActivityStateEvent
    {
        public ActivityState State { get; set; }

        public DateTime Time { get; set; }
    }
}
