using ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.Common.Panel.Animation;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot.Modular.PersonalJackpotModule.Controller
{
    /// <summary>
    /// The personal jackpots' panel on the machine's jackpot panel: a won jackpot's item plays its reset state (an invented
    /// name: no file names it).
    /// </summary>
    public class PersonalJackpotPanelController : IPersonalJackpotPanelController
    {
        private const string ResetState = "reset";

        private readonly JackpotPanelItemAnimationController _items;

        public PersonalJackpotPanelController(JackpotPanelItemAnimationController items)
        {
            _items = items;
        }

        public void ResetForJackpot(NamedJackpot jackpot) => _items.Play(jackpot, ResetState);
    }
}
