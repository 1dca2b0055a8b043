namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Controller
{
    /// <summary>The personal jackpots' panel: a won jackpot's item starts again from its reset.</summary>
    public interface IPersonalJackpotPanelController
    {
        void ResetForJackpot(NamedJackpot jackpot);
    }
}
