#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Determine multipliers from server to product item
    /// </summary>
    public class MultiplierInfoResponse
    {
        ///<summary>
        ///Name of multiplier
        ///</summary>
        public string? multiplierName;

        ///<summary>
        ///Multiplier value
        ///</summary>
        public double? multiplierValue;
    }
}
