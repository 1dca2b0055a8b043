/*
 * Holds default counts and delays for the auto-played mini game: nine items on the board, of which
 * the first six prize kinds are always placed, plus waits and hide-delay bounds read through
 * IAutoPlayGameConfig.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    public class Slot197AutoPlayGameConfig : IAutoPlayGameConfig
    {
        public int ItemCount { get; set; } = 9;
        public int FixedItemCount { get; set; } = 6;
        public int DelayBetweenLast { get; set; } = 200;
        public int DelayBeforeStart { get; set; } = 500;
        public int DelayBeforeHide { get; set; } = 2000;
        public int DelayBeforeWin { get; set; } = 2000;
        public int MinHideDelay { get; set; } = 300;
        public int MaxHideDelay { get; set; } = 1000;
    }
}
