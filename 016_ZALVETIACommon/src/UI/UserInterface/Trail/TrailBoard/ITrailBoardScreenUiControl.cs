/*
 * Declares a trail board popup with a Unit result, exposing back, middle and front layers, a trail
 * line, a player node, and throw and info events.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.ShowingProcessors;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Navigation;

namespace ZALVETIA.Common.UI.UserInterface.Trail.TrailBoard
{
    public interface ITrailBoardScreenUiControl : IPopupV3<Unit>
    {
        event Action ThrowButtonPressed;
        event Action InfoButtonPressed;
        ContainerNode Back { get; }
        ContainerNode Middle { get; }
        ContainerNode Front { get; }
        LinearLayoutGroupNode TrailLine { get; }
        ControlNode Player { get; }
        ContainerNode TouchHookHolder { get; }
        /// <summary>
        /// Returns a ParallelInterval built from a float distance and an int duration.
        /// </summary>
        ParallelInterval MovingScreenAction(float distance, int duration);
    }
}
