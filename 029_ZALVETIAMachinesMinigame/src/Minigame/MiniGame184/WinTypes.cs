/*
 * Win kinds for minigame 184, each pinned to an explicit integer value that is not contiguous with
 * the others.
 */
namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame184
{
    public enum WinTypes
    {
        AdditionalPicks = 3,
        AvgBetMultiplier = 5,
        Jackpot = 6,
    }
}
