/*
 * An interval action with no behaviour of its own beyond its duration, which defaults to zero.
 */
namespace Evtero.Actions.Interval {
    public class EmptyIntervalAction : AbstractIntervalAction {
        public EmptyIntervalAction(float durationInMilliseconds = 0f) {
            DurationInMilliseconds = durationInMilliseconds;
        }
    }
}
