/*
 * Declares the email entry popup, an Infinity Challenge mission popup with back support, that
 * reports text changes and save clicks with a string, shows or hides an email warning, closes
 * itself and has a settable position.
 */
using System;
using Evtero;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;
using ZALVETIA.Common.UserInterface.Popups;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface
{
    public interface IFillEmailPopup : IInfinityChallengeMissionPopup, INavigationBackSupport
    {
        #region Public events

        event Action EmailTextChanged;
        
        event Action<string> SaveButtonClicked;
        #endregion
        
        Vector2D Position { get; set; }
        
        void ErrorMsg_EmailWarningHide();
        
        void ErrorMsg_EmailWarningShow();

        void ClosePopup();
    }
}
