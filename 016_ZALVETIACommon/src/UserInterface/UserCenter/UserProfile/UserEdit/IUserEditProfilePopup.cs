/*
 * Declares the user edit profile popup, combining a unit-result content view with the profile
 * popup contract. It raises events for name and email edits, save, status, avatar, private mode,
 * calendar, gender and country. It takes private mode and email visibility flags and exposes the
 * email text for reading and writing. Tooltip and error methods switch the user name hint among
 * warning, English and default, and show or hide the email warning.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UserInterface.UserCenter.UserProfile.UserEdit
{
    public interface IUserEditProfilePopup : IContentViewWithResult<Unit>, IUserProfilePopup
    {
        event Action UserNameTextChanged;

        event Action SaveClicked;

        event Action<string> ProfileStatusClicked;

        event Action AvatarClicked;

        event Action<bool> PrivateModeChanged;

        event Action CalenderClicked;

        event Action GenderClicked;

        event Action CountryClicked;

        event Action EmailTextChanged;

        event Action EmailStartEditing;

        bool PrivateMode { set; }

        /// <summary>
        /// EmailText is the only readable property in this interface, so callers read the email
        /// back through it.
        /// </summary>
        string EmailText { get; set; } 

        bool EmailHidden { set; }

        void UserNameTooltip_Warning();

        void UserNameTooltip_English();

        void UserNameTooltip_Default();

        void ErrorMsg_EmailWarningShow();

        void ErrorMsg_EmailWarningHide();

        void ClosePopup();

        void LabelCaptionsReset();
    }
}
