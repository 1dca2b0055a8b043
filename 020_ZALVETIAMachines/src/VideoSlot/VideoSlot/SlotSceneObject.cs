/*
 * Scene object that passes each touch delivered to its OnTouch override on to the handlers
 * subscribed to its Touch event, and does nothing when no handler is attached.
 */
using System;
using Slots.Common;
using Evtero.Actions.Interval;
using Evtero.Content;
using Evtero.Events;
using Evtero.Models;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Video;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    public class SlotSceneObject : SceneObject
    {
        public event Action<AbstractTouchEvent> Touch;

        public SlotSceneObject(SlotsGame game, IContentManager manager) : base(game)
        {
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (Touch != null)
                Touch(e);
        }
    }
}
