namespace ZALVETIA.Machines.Slot.Slot.Slot158.StickyWilds
{
    /// <summary>
    /// Locates one sticky icon by engine, reel and row.
    /// </summary>
    internal struct Slot158MultiEngineStickyIconInfo
    {
        /// <summary>
        /// Engine Id
        /// </summary>
        public int EngineId;

        /// <summary>
        /// Reel Id
        /// </summary>
        public int ReelId;

        /// <summary>
        /// Line Id, started from top (0).
        /// </summary>
        public int LineId;
    }
}
