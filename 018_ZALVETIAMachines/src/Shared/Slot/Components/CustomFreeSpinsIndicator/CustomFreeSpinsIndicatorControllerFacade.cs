/*
 * Passes each indicator call on to every controller it was built with, in the order given. With no
 * controllers, every call does nothing.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator
{
    /// <summary>Shows and hides each of its indicators, in the order given.</summary>
    public class CustomFreeSpinsIndicatorControllerFacade : ICustomFreeSpinsIndicatorControllerFacade
    {
        private readonly IList<ICustomFreeSpinsIndicatorController> _controllers;

        public CustomFreeSpinsIndicatorControllerFacade(params ICustomFreeSpinsIndicatorController[] controllers)
        {
            // The params array itself is stored, so the set of controllers is fixed when the
            // facade is built.
            _controllers = controllers;
        }

        public void ShowIndicator(bool isRestore)
        {
            foreach (var controller in _controllers)
            {
                controller.ShowIndicator(isRestore);
            }
        }

        public void HideIndicator()
        {
            foreach (var controller in _controllers)
            {
                controller.HideIndicator();
            }
        }

        public void UpdateIndicator(int value)
        {
            // Every controller receives the same value, with no offset per controller.
            foreach (var controller in _controllers)
            {
                controller.UpdateIndicator(value);
            }
        }
    }
}
