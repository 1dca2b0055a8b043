namespace ZALVETIA.Machines.VideoSlot.NRE
{
    /// <summary>
    /// Spin type.
    /// </summary>
    public enum SpinType : int
    {
        /// <summary>
        /// Values are explicit, so keep them as they are if they are stored or exchanged.
        /// </summary>
        Regular = 0,
        FreeSpin = 1,
        ReSpin = 2,
    }
}
