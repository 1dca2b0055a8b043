/*
 * Maps a win state to its lowercase name; any value outside the enum falls back to "default".
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    public static class SweetDoublesWinExtension
    {
        public static string GetName(this SweetDoublesWinState winState)
        {
            switch (winState)
            {
                case SweetDoublesWinState.Big:
                    return "big";
                case SweetDoublesWinState.Mega:
                    return "mega";
                case SweetDoublesWinState.Small:
                    return "small";
                // None has the same value as Default, so it maps to "default" as well.
                case SweetDoublesWinState.Default:
                default:
                    return "default";
            }
        }
    }
}
