using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Popups.Jackpot;
using Slots.Common.Machines.Resources;

namespace ZALVETIA.Machines.Shared.Popups.Jackpot.Factory
{
    /// <summary>Makes the shared jackpot popup of one popup type from the machine's scene of that type.</summary>
    public class JackpotPopupFactory : IJackpotPopupFactory
    {
        private readonly ISlotUiControlFactory _controlFactory;

        public JackpotPopupFactory(ISlotUiControlFactory controlFactory, string popupType)
        {
            _controlFactory = controlFactory;
            PopupType = popupType;
        }

        public string PopupType { get; }

        public Task<JackpotPopup> CreatePopupAsync(CancellationToken token)
        {
            return _controlFactory.CreateAndInitializeAsync<JackpotPopup>(token, PopupType);
        }
    }
}
