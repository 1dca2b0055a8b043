using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Shared.Slot.SlotFeatures
{
    /// <summary>The server's features that the MAAS slots' parts depend on.</summary>
    public static class SlotFeaturesDependencyConstantsProvider
    {
        /// <summary>The feature that lets the player turn fast spins on.</summary>
        public static FeatureType FastSpinFeatureType => FeatureType.FastSpin;
    }
}
