/*
 * Event types for Slot189; LandingStarted carries an IconIndex fixed when the event is
 * constructed.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot189
{
    using ReelsEngine.BaseGame;

    public class Slot189Events
    {
        public class LandingStarted
        {
            public readonly IconIndex Icon;

            public LandingStarted(IconIndex icon)
            {
                this.Icon = icon;
            }
        }
    }
}
