/*
 * Declares a deposit box finish screen that closes with a unit result and raises an event when
 * collect is clicked.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;

namespace ZALVETIA.Common.UserInterface.DepositBox
{
    public interface IDepositBoxFinishCollectScreen : IContentViewWithResult<Unit>
    {
        event Action CollectClicked;
    }
}
