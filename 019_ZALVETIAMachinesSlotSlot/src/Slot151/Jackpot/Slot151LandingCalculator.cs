using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot151.Jackpot
{
    /// <summary>The jackpot panel's landing of a slot with no jackpot icons: no reel's landing is anticipated.</summary>
    internal class Slot151LandingCalculator : LandingCalculator
    {
        public Slot151LandingCalculator() : base(new int[0], new List<int>(), 1)
        {
        }
    }
}
