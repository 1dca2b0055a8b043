/*
 * Exposes an info tooltip container and an event raised on info tooltip click.
 */
using System;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.FourKingdoms
{
    public interface IInfoTooltipHolder
    {
        ContainerNode GetInfoTooltipHolder();
        event Action InfoTooltipClick;
    }
}
