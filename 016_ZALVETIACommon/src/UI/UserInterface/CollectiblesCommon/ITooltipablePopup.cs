/*
 * Popup that takes an asynchronous tooltip show callback and exposes the container that hosts
 * tooltips.
 */
using System;
using System.Threading.Tasks;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon
{
    public interface ITooltipablePopup
    {
        void SubscribeShowTooltip(Func<Task> showAsync);
        ContainerNode TooltipHolder { get; }
    }
}
