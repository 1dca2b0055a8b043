namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Controller
{
    /// <summary>A jackpot panel's item as its module is given it: its jackpot and when it is shown again.</summary>
    public class JackpotPanelItemBehavior
    {
        public JackpotPanelItemBehavior(NamedJackpot type, JackpotUpdateBehavior updateBehavior)
        {
            Type = type;
            UpdateBehavior = updateBehavior;
        }

        public NamedJackpot Type { get; }

        public JackpotUpdateBehavior UpdateBehavior { get; }
    }
}
