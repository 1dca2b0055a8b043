using Evtero.Actions.Interval;
using Evtero.Content;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.Screen;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
    /// <summary>
    /// Video slot 42's slot (VideoSlot42 is its only user and plays it as VideoSlot29 plays Slot29):
    /// slot 29's stacked icons' big video (its stack video, the events as it starts and ends), and whether the win
    /// lines' sound waits for that video: it does from the spin whose stack video is made, until the plug-in says no.
    /// </summary>
    internal class Slot42 : Slot29
    {
        public Slot42(SlotsGame game, IContentManager commonContentManager, IDispatcher dispatcher)
            : base(game, commonContentManager, dispatcher)
        {
        }

        public bool PlayLinesSound { get; set; }

        protected override AbstractIntervalAction GetAdditionalVideoAction(SpinResult result)
        {
            var action = base.GetAdditionalVideoAction(result);
            if (StackVideo != null)
            {
                PlayLinesSound = true;
            }
            return action;
        }
    }
}
