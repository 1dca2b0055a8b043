/*
 * Numbers calendar days since install, with the install day as day 1; only days 1 to 7 are logged.
 */
using System;

namespace CampaignMetrics.Models
{
    internal class RetentionDay
    {
        internal const int MinValue = 1;
        internal const int MaxValue = 7;
        
        public int Value { get; set; }

        internal bool NeedToBeLogged()
        {
            return Value >= MinValue && Value <= MaxValue;
        }

        internal static RetentionDay Calculate(DateTime installationDate, DateTime currentDate)
        {
            if (installationDate > currentDate)
            {
                return new RetentionDay {Value = 0};
            }

            // Times are dropped: installed at 23:00 and checked at 01:00 the next day gives Days 1
            // and Value 2.
            var timeSpan = currentDate.Date - installationDate.Date;
            return new RetentionDay {Value = timeSpan.Days + 1};
        }
    }
}
