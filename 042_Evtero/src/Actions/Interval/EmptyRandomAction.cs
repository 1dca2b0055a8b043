/*
 * An interval action whose duration is drawn again from the supplied XorshiftRandom between Min
 * and Max at each Begin, before the base Begin runs.
 */
using Evtero.Utils;

namespace Evtero.Actions.Interval
{
    public class EmptyRandomAction : AbstractIntervalAction
    {
        private readonly XorshiftRandom _random; 
        public int Min;
        public int Max;

        public EmptyRandomAction(XorshiftRandom random)
        {
            _random = random;
        }

        public override void Begin()
        {
            DurationInMilliseconds = _random.Next(Min, Max);
            base.Begin();
        }
    }
}
