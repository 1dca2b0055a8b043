/*
 * Declares a deposit box retry screen that is initialized with a confirmation state, opened as a
 * popup, and raises confirm and close events.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UserInterface.DepositBox
{
    public interface IDepositBoxTryAgainScreen : IContentViewWithResult<Unit> 
    {
        event Action OnConfirmationPressed;
        event Action OnClosePressed;

        void Init(DepositBoxConfirmationScreenState state);

        void OpenPopup();
    }
}
