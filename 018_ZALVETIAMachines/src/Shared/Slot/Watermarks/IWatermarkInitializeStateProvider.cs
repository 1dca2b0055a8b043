namespace ZALVETIA.Machines.Shared.Slot.Watermarks
{
    /// <summary>Whether the slot opens with the watermarks its data gives.</summary>
    public interface IWatermarkInitializeStateProvider
    {
        bool SetInitialWatermarks { get; }
    }
}
