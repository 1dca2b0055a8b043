namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Item.Factory
{
    /// <summary>The scene form of a jackpot panel's item (its amount is the text its panel's pattern names in each).</summary>
    // ReSharper disable InconsistentNaming
    public enum JackpotItemStructureType
    {
        Safe,
        New,
        ComplexType1,
        PER_LINE,
        JackpotLabel,
        StructureWithReferences
    }
    // ReSharper restore InconsistentNaming
}
