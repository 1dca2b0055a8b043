using System;
using System.Collections.Generic;
using ZALVETIA.Common.Analytics.ANRs;

namespace ZALVETIA.Android.Common.ANRs
{
    /// <summary>
    /// A freeze of the activity's main thread, with the activity's lifecycle around it.
    /// </summary>
    internal class AndroidAnrModel : AnrModel
    {
        public ActivityState ActivityStateWhenAnrDetected { get; set; }

        /// <summary>
        /// The lifecycle events between the main thread's last answer and the freeze.
        /// </summary>
        public IReadOnlyList<ActivityStateEvent> ActivityEventsSinceLastResponse { get; set; }

        /// <summary>
        /// How long after the application's start the freeze came.
        /// </summary>
        public TimeSpan OccuredAfterTime { get; set; }

        public bool LobbyV2Enabled { get; set; }
    }
}
