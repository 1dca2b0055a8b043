/*
 * Lowercase string keys for the seven jackpot popup tiers; being const, each value is compiled
 * into callers, so changing one requires rebuilding them.
 */
namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Mapping
{
    public static class JackpotPopupTypes
    {
        public const string Mini = "mini";
        public const string Minor = "minor";
        public const string Major = "major";
        public const string Maxi = "maxi";
        public const string Mega = "mega";
        public const string Super = "super";
        public const string Grand = "grand";
    }
}
