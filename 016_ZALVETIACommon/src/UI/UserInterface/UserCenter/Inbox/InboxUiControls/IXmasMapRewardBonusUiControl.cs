/*
 * Declares an inbox scroll item combining four interfaces, whose collect event passes an inbox
 * item handling strategy.
 */
using System;
using ZALVETIA.Common.UI.Model.Inbox;
using Evtero.MVC;

namespace ZALVETIA.Common.UI.UserInterface.UserCenter.Inbox.InboxUiControls
{
	public interface IXmasMapRewardBonusUiControl : IInboxUiControl, IScrollItem, IDisposable, ICollectCoinsUiControl
    {
        event Action<IInboxItemHandlingStrategy> OnCollectXmasBonusButtonClicked;
    }
}
