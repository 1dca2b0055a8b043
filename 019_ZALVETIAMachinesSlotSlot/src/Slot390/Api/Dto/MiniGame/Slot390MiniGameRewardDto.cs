namespace ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.MiniGame
{
    /// <summary>
    /// What a MAAS mini game's answer awards: its free spins (their count), as Slot451's mini game route reads them.
    /// </summary>
    public class Slot390MiniGameRewardDto
    {
        public Slot390MiniGameFreeSpinsRewardDto freeSpin { get; set; }
    }

    /// <summary>The free spins a mini game awards.</summary>
    public class Slot390MiniGameFreeSpinsRewardDto
    {
        public int Count { get; set; }
    }
}
