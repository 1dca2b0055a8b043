/*
 * Result handed back when the Dragon Run screen closes; setting Exception is what makes IsFailed
 * true.
 */
using System;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunScreenCloseResult
    {
        public bool NeedReloadForNextRound { get; set; }

        public int ExtraWheelsAmount { get; set; }

        public Exception Exception { get; set; }

        public bool IsFailed => Exception != null;
    }
}
