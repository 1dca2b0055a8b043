namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Switcher
{
    /// <summary>Shows the machine's jackpot panel of the name given (a game mode's panel), animated or as it stands.</summary>
    public interface IActiveJackpotPanelController
    {
        void EnablePanel(string panelName);

        void EnableStaticPanel(string panelName);
    }
}
