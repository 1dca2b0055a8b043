namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller
{
    /// <summary>When a jackpot panel's item is shown again: with the panel, on its own, or as its data changes.</summary>
    // ReSharper disable InconsistentNaming
    public enum JackpotUpdateBehavior
    {
        Default,
        DEFAULT = Default,
        Independent,
        UpdateBehavior_OnJackpotDataModelUpdate
    }
    // ReSharper restore InconsistentNaming
}
