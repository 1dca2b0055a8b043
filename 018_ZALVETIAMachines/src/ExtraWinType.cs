namespace ZALVETIA.Machines
{
    /// <summary>
    /// Provide type of extra machine win
    /// </summary>
    public enum ExtraWinType
    {
        /// <summary>
        /// No extra win
        /// </summary>
        None,

        /// <summary>
        /// Big win type 
        /// </summary>
        BigWin,

        /// <summary>
        /// Mega win type 
        /// </summary>
        MegaWin,

        /// <summary>
        /// A win with no extra win (the MAAS wheel's answer without a win type)
        /// </summary>
        Regular
    }
}
