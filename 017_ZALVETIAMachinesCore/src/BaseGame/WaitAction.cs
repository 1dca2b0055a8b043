/*
 * Update returns the Skip flag every call, so setting Skip alone changes its result.
 */
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Core.BaseGame
{
    public class WaitAction : AbstractIntervalAction
    {
        public bool Skip { get; set; }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return Skip;
        }
    }
}
