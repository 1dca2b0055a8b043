#nullable enable

namespace Melretix.Payments.Models.Batch
{
    /// <summary>
    /// Could be discount e.g. or Multiplier on value.
    /// </summary>
    public class AppliedBenefit
    {
        ///<summary>
        ///Start date e.g. from where it's acting on getting cost
        ///</summary>
        public long? startDate;

        ///<summary>
        ///Expired date of the information
        ///</summary>
        public long? endDate;

        ///<summary>
        ///Type of benefit [discount, multiplier]
        ///</summary>
        public string? type;

        ///<summary>
        ///Information that in calculations could be multipled to result
        ///</summary>
        public double? multiplier;

        ///<summary>
        ///Transformed valus as %, inc, etc
        ///</summary>
        public string? transformation;
    }
}
