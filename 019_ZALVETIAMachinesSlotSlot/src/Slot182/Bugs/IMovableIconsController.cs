using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot182.Bugs
{
    /// <summary>
    /// Plays icons that move over the reels by position (counted row by row): shown, hidden, moving, changing into the
    /// icon they replace, leaving, and any extra animation of the machine's. Initialize finds them in the scene first.
    /// </summary>
    public interface IMovableIconsController
    {
        void Initialize();
        void ShowIconsOnPosition(IList<int> positions);
        void HideIconOnPosition(int position);
        void ShowMoveAnimation(int position);
        void ShowChangeAnimation(ReplaceableIcon icon);
        void ShowLeaveAnimation(IList<int> positions);
        void ShowAdditionalAnimation(IList<int> positions);
        void StopMoveAnimations();
        Task PlayChangeSoundAsync();
    }
}
