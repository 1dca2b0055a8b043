namespace ZALVETIA.Machines
{
    /// <summary>
    /// Type of fade
    /// </summary>
    public enum Fade
    {
        /// <summary>
        /// Fade in
        /// </summary>
        In,
        /// <summary>
        /// Fade out
        /// </summary>
        Out
    }
}
