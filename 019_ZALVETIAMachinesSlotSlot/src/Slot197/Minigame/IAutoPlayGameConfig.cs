/*
 * Settable int settings for the auto-play game: delays before hide, start and win and between
 * last, two item counts, and a min and max hide delay.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot197.Minigame
{
    public interface IAutoPlayGameConfig
    {
        int DelayBeforeHide { get; set; }

        int DelayBeforeStart { get; set; }

        int DelayBeforeWin { get; set; }

        int DelayBetweenLast { get; set; }

        int ItemCount { get; set; }

        int FixedItemCount { get; set; }

        int MaxHideDelay { get; set; }

        int MinHideDelay { get; set; }
    }
}
