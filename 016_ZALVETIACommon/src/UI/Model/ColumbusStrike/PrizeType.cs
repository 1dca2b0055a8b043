using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.ColumbusStrike
{
    /// <summary>
    /// Типы призов миниигры Columbus Strike.
    /// </summary>
    public enum PrizeType
    {
        /// <summary>
        /// Приз с доски.
        /// </summary>
        [Value("BOARD")]
        Board, 
        /// <summary>
        /// Большой приз. На данный момент не используется.
        /// </summary>
        [Value("GRAND")]
        Grand 
    }
}
