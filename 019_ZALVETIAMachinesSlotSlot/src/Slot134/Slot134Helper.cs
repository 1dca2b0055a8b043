namespace ZALVETIA.Machines.Slot.Slot.Slot134
{
    /// <summary>Machine 134's free spins' modes: the collectable mode's id (2) is invented, as no file gives it.</summary>
    public static class Slot134Helper
    {
        public const int CollectableMinigameId = 2;

        public static bool IsCollectableMinigame(int freeSpinModeId) => freeSpinModeId == CollectableMinigameId;
    }
}
