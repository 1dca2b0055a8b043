/*
 * Declares the Slot200 sticky icon animator, which dims and undims icons, sticks wilds by reel and
 * line, and shows or awaits hiding of the tall witch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    public interface IStikyIconAnimator
    {
        void DimIcons();
        void UnDimIcons();
        void StickWild(int reelIndex, int line);

        void StickTallWitch();
        Task HideTallWitchAsync();

        /// <summary>
        /// Takes the reels as nested integer lists, and a recovery flag that callers pass through.
        /// </summary>
        void SetMainEngineIcons(List<List<int>> originalReels, bool isRecovery);
        void StickDimmedIcons(List<List<int>> currentResponseViewReels);
        void ClearStyckIcons();
    }
}
