/*
 * Action with a fixed duration in milliseconds that finishes once the scaled elapsed time reaches
 * that duration. A negative duration never finishes, and DurationInSeconds reads and writes the
 * same field converted.
 */
namespace Evtero.Actions.Interval
{
    public abstract class AbstractIntervalAction : AbstractAction
    {
        public float DurationInMilliseconds;

        public float DurationInSeconds
        {
            get
            {
                return DurationInMilliseconds*0.001f;
            }
            set
            {
                DurationInMilliseconds = value*1000;
            }
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {

            return DurationInMilliseconds >= 0 && elapsedtime >= DurationInMilliseconds;
        }
    }
}
