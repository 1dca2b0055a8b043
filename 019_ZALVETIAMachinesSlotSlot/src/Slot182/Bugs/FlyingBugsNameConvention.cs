/*
 * Maps the bug controller's generic icon names to fixed scene ids, to pattern strings with a {0}
 * index placeholder, and to state-machine event names. Each property returns a constant, so the
 * convention holds no state.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot182.Bugs
{
    public class FlyingBugsNameConvention : IMovableIconsNameConvention
    {
        public string IconsHolderId { get { return "bugs_holder"; } }
        public string IconSoundId { get { return "bug_sound"; } }
        public string IconPattern { get { return "bug_{0}"; } }
        public string IconMoveAnimationId { get { return "fly"; } }
        public string ChangeAnimationId { get { return "change"; } }
        public string LeaveAnimationId { get { return ""; } }
        public string ActiveIconStateId { get { return "restore"; } }
        public string InactiveIconStateId { get { return "default"; } }
        public string ShowIconStateId { get { return "show"; } }
        public string HideIconStateId { get { return "hide"; } }
    }
}
