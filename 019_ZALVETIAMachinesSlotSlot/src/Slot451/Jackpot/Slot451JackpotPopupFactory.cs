/*
 * Creates Slot451JackpotPopup instances through the UI control factory and returns them as the
 * shared JackpotPopup type. The PopupType string is set at construction, passed to each creation
 * call and exposed as a property.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups.Jackpot;
using ZALVETIA.Machines.Shared.Popups.Jackpot.Factory;
using Slots.Common.Machines.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Jackpot
{
    public class Slot451JackpotPopupFactory : IJackpotPopupFactory
    {
        private readonly ISlotUiControlFactory _controlFactory;

        public string PopupType { get; }

        public Slot451JackpotPopupFactory(ISlotUiControlFactory controlFactory, string popupType)
        {
            _controlFactory = controlFactory;
            PopupType = popupType;
        }

        public async Task<JackpotPopup> CreatePopupAsync(CancellationToken token)
        {
            // The factory call returns the derived popup, and awaiting it lets the method return
            // that popup as its JackpotPopup result.
            return await _controlFactory.CreateAndInitializeAsync<Slot451JackpotPopup>(token, PopupType);
        }
    }
}
