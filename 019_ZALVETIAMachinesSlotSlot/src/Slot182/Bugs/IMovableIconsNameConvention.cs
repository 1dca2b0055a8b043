namespace ZALVETIA.Machines.Slot.Slot.Slot182.Bugs
{
    /// <summary>
    /// The scene's names for icons that move over the reels: their holder and sound, the pattern of each position's icon
    /// ({0} is the position) and the state machine events and states they play.
    /// </summary>
    public interface IMovableIconsNameConvention
    {
        string IconsHolderId { get; }
        string IconSoundId { get; }
        string IconPattern { get; }
        string IconMoveAnimationId { get; }
        string ChangeAnimationId { get; }
        string LeaveAnimationId { get; }
        string ActiveIconStateId { get; }
        string InactiveIconStateId { get; }
        string ShowIconStateId { get; }
        string HideIconStateId { get; }
    }
}
