using Evtero.Ext;

namespace ZALVETIA.Machines
{
    /// <summary>
    /// Provide type of extra machine win (with the text the server's answers and the spin response write
    /// for it)
    /// </summary>
    public enum ExtraWinType
    {
        /// <summary>
        /// No extra win
        /// </summary>
        [Value("NONE")]
        None,

        /// <summary>
        /// Big win type 
        /// </summary>
        [Value("BIGWIN")]
        BigWin,

        /// <summary>
        /// Mega win type 
        /// </summary>
        [Value("MEGA_WIN")]
        MegaWin,

        /// <summary>
        /// A win with no extra win (the MAAS wheel's answer without a win type)
        /// </summary>
        Regular,

        /// <summary>
        /// Regular as 409's answers' readers name it
        /// </summary>
        REGULAR = Regular,

        /// <summary>
        /// Regular as 442's and 417's spin answers' readers name it
        /// </summary>
        Normal = Regular,

        /// <summary>
        /// None as 417's spin answer's reader names it
        /// </summary>
        NONE = None
    }
}
