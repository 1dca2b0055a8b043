/*
 * Toggles Checked and fires DoClick when a touch is released inside the node; other touch events
 * change nothing but are still accepted while CaptureTouch holds.
 */
using Evtero.Events;

namespace Evtero.Scene.V3.Widgets
{
    public class CheckBoxNode : AbstractButtonNode
    {
        public CheckBoxNode(Game game, int capacity = 0) : base(game, capacity)
        {
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            if (CaptureTouch)
            {
                if (e is UpEvent ue && IsInPoint(ue.UpTouch.Location))
                {
                    Checked = !Checked;
                    DoClick();
                }

                e.Accept(this);
            }
        }
    }
}
