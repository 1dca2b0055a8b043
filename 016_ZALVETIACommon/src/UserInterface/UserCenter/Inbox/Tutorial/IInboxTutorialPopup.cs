/*
 * Declares the inbox tutorial popup, which closes with a unit result and raises an event when its
 * learn button is clicked.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox.Tutorial
{
    public interface IInboxTutorialPopup : IContentViewWithResult<Unit>
    {
        event Action LearnBtnClicked;
    }
}
