/*
 * Push button that tracks a press and clicks on release.
 */
using Evtero.Components;
using Evtero.Events;

namespace Evtero.Scene.V2.Widgets
{
    public class Button : AbstractButton
    {
        public Button(Game game) : base(game)
        {
        }

        /// <summary>
        /// Down follows the pointer: set on touch, cleared on cancel, and during a move true only
        /// while inside. A release clicks only while Down, so dragging out and releasing gives no
        /// click, while dragging back in first does.
        /// </summary>
        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (e is TouchEvent)
            {
                Down = true;
            }
            else if (e is CancelTouchEvent)
            {
                Down = false;
            }
            else if (e is MoveEvent)
            {
                MoveEvent moveEvent = (MoveEvent)e;
                Down = IsInPoint(moveEvent.MoveTouch.Location);
            }
            else if (e is UpEvent && Down)
            {
                Down = false;
                DoClick();
            }
            base.OnTouch(e);
        }
    }
}
