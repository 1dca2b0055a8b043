/*
 * Scatter popup that waits for the base animation of the picked button, then posts dim to every
 * other button at once and waits until all of those complete.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.ScatterGameSelector.Popup;
using Evtero.Ext;
using Evtero.Scene.V3;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93ScatterPopup : ScatterGameSelectorPopup
    {
        public Slot93ScatterPopup(ContainerNode node) : base(node)
        {
        }

        protected override async Task AnimateSelectedButton()
        {
            await base.AnimateSelectedButton();

            List<Task> buttonAnimations = new List<Task>();
            for (int i = 0; i < Buttons.Length; i++)
            {
                if (i != SelectedButtonId)
                {
                    buttonAnimations.Add(Buttons[i].PostStateMachineEventAsync("dim"));
                }
            }

            // Task.WhenAll on an empty list completes at once, so a single-button popup returns
            // immediately.
            await Task.WhenAll(buttonAnimations);
        }
    }
}
