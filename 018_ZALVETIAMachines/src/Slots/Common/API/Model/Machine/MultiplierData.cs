namespace Slots.Common.API.Model.Machine
{
    /// <summary>The bet multiplier a spin is asked with.</summary>
    public class MultiplierData
    {
        public int betMultiplierId;
        public int betMultiplierValue;
    }
}
