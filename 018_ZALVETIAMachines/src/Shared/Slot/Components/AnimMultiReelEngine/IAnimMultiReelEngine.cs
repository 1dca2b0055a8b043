namespace ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine
{
    /// <summary>
    /// The animation engine of a multi-engine slot (one engine over the whole view, on which the wins play; 417's
    /// module registers it).
    /// </summary>
    public interface IAnimMultiReelEngine
    {
        /// <summary>The animation engine's cells set to its part of the current response.</summary>
        void UpdateAnimEngine();
    }
}
