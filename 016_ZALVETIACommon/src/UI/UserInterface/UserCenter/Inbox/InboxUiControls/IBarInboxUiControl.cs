/*
 * Declares a disposable inbox scroll item with paired button subscribe and unsubscribe calls and
 * setters for amount, type, user name and collect state.
 */
using System;
using Evtero.MVC;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox.InboxUiControls
{
    public interface IBarInboxUiControl: IInboxUiControl, IScrollItem, IDisposable
    {
        void SubscribeButton();
        void UnSubscribeButton();
        
        void SetAmount(int amount);
        void SetType(string type);
        void SetUserName(string name);

        void SetCollectButtonState();
    }
}
