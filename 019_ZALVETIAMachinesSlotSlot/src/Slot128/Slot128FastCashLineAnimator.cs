/*
 * Reuses the Slot77 fast cash line animator, changing only its CorrectIconId hook, which now
 * delegates to Slot115Utils.CorrectIconId.
 */
using ZALVETIA.Machines.Slot.Slot.Slot115;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    internal class Slot128FastCashLineAnimator : Slot77.JekyllsJackpotFastCashLineAnimator
    {
        public Slot128FastCashLineAnimator(ReelsEngine.ReelEngine engine, ILineModel lineModel, string animationName, IReelsLinesObject lineRenderer) : base(engine, lineModel, animationName, lineRenderer)
        {
        }

        protected override int CorrectIconId(int iconIndex)
        {
            return Slot115Utils.CorrectIconId(iconIndex);
        }
    }
}
