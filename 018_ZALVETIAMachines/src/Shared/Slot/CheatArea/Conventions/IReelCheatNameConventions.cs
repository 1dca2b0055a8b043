namespace ZALVETIA.Machines.Shared.Slot.CheatArea.Conventions
{
    public interface IReelCheatNameConventions
    {
        /// <summary>
        /// Maps a reel index to its cheat name. The valid index range is left to the
        /// implementation.
        /// </summary>
        string GetCheatForReel(int reelIndex);
    }
}
