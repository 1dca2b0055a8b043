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
        MegaWin
    }
}
