#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Response price after calculation
    /// </summary>
    public class LocalPrice
    {
        ///<summary>
        ///Response calculated currency(EVT, USD, etc)
        ///</summary>
        public string? currency;

        ///<summary>
        ///Response calculated value
        ///</summary>
        public double? value;
    }
}
