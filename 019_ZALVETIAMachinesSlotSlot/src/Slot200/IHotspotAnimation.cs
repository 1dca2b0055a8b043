/*
 * Declares the Slot200 hotspot animation contract: landing and resetting two spots, placing them
 * in four corners, highlighting both, making them static or hiding them, and per-icon land and win
 * effects.
 */
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
    public interface IHotspotAnimation
    {
        void LandFirstSpot();
        void LandSecondSpot();
        void ResetSpots();

        void PutLeftTop();
        void PutLeftBottom();
        void PutRightTop();
        void PutRightBottom();

        /// <summary>
        /// Returns a task, unlike the placement calls, so callers can await the highlight before
        /// going on.
        /// </summary>
        Task HighlightBothAsync();

        void MakeBothStatic();

        void HideBoth();

        void LandIcon(int reelIndex, int lineIndex);
        Task WinIcon(int reelIndex, int lineIndex);
    }
}
