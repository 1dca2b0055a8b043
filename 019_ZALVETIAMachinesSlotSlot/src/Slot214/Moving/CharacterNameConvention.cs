/*
 * Derives a set of animation, state and sound IDs from one name: most IDs append a suffix to that
 * name, while the icon pattern and the change, inactive, show and hide IDs are fixed strings.
 */
using ZALVETIA.Machines.Slot.Slot.Slot182.Bugs;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Moving
{
    public class CharacterNameConvention : IMovableIconsNameConvention
    {
        private readonly string _name;

        /// <summary>
        /// A null name becomes empty in interpolation, so the holder ID would read "_holder".
        /// </summary>
        public CharacterNameConvention(string name)
        {
            _name = name;
        }

        public string IconsHolderId => $"{_name}_holder";

        public string IconSoundId => $"{_name}_sound";

        /// <summary>
        /// This is not interpolated, so "{0}" stays as a literal composite-format slot. Formatting
        /// it with 3 would give "icon_3".
        /// </summary>
        public string IconPattern => "icon_{0}";

        public string IconMoveAnimationId => $"{_name}_move";

        public string ChangeAnimationId => "change";

        public string LeaveAnimationId => $"{_name}_leave";

        public string ActiveIconStateId => $"{_name}_static";

        public string InactiveIconStateId => "default";

        public string ShowIconStateId => "show";

        public string HideIconStateId => "hide";
    }
}
