/*
 * Declares a disposable bonus-button behavior that picks a default index from a button list and
 * runs a switcher driven by a frame pulse.
 */
using System;
using System.Collections.Generic;
using Evtero;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons
{
    public interface IUserCenterBonusButtonsBehavior: IDisposable
    {
        event Action Elapsed;
        int GetDefaultButtonIndex(IList<UserCenterBonusButtonItem> buttons);
        void InitButtonSwitcher(IFramePulse framePulse);
        void ResetButtonSwitcher();
    }
}
