namespace ZALVETIA.Machines.Core.Sounds
{
    /// <summary>What the machines read of a reels' sound model by another name.</summary>
    public static class ReelSoundModelExtensions
    {
        /// <summary>The spin's stop sound by its node's id (a reading: Slot450's stop names its stop sound so).</summary>
        public static string GetStopSpinSound(this IReelSoundModel model)
        {
            return model.GetStopReelSound()?.Id;
        }
    }
}
