/*
 * Holds internal Slot93 constants: icon ids, an anticipation time and a fly-out speed multiplier.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal static class Slot93Constants
    {
        /// <summary>
        /// GiantIconId and GiantIconLineId are both 0, while ScatterIconId is 1.
        /// </summary>
        public const int GiantIconId = 0;
        public const int GiantIconLineId = 0;
        public const int ScatterIconId = 1;
        public const int AnticipationTime = 1200;
        public const int CompositeIconId = 12;
        public const int Hi4IconId = 3;
        public const float FlyOutSpeedMultiplier = 2.0f;
    }
}
