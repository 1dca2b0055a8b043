/*
 * Turns a touch sequence into a press-and-release click: touching sets Checked, moving keeps it
 * only while the point is inside, cancelling clears it, and release fires DoClick only if still
 * Checked.
 */
using Evtero.Events;

namespace Evtero.Scene.V3.Widgets
{
    public class ButtonNode : AbstractButtonNode
    {
        public ButtonNode(Game game, int capacity = 0) : base(game, capacity)
        {
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (CaptureTouch)
            {
                if (e is TouchEvent)
                {
                    Checked = true;
                }
                else if (e is CancelTouchEvent)
                {
                    Checked = false;
                }
                else if (e is MoveEvent me)
                {
                    Checked = IsInPoint(me.MoveTouch.Location);
                }
                else if (e is UpEvent && Checked)
                {
                    Checked = false;
                    DoClick();
                }

                e.Accept(this);
            }
        }
    }
}
