namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Controller
{
    /// <summary>A machine's jackpot panel: shows its jackpots' amounts again (as the bet changes).</summary>
    public interface IJackpotPanelController
    {
        void Update();
    }
}
