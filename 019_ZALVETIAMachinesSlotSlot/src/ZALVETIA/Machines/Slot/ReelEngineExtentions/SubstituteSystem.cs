namespace ZALVETIA.Machines.Slot.ReelEngineExtentions
{
    /// <summary>
    /// The component that marks the entities a substitution draws over the stopped reels.
    /// </summary>
    public static class SubstituteSystem
    {
        public const string SubstituteMarker = "SubstituteMarker";
    }
}
