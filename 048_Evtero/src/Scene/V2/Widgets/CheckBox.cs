/*
 * Toggle button: a release inside its bounds flips Down and clicks, while the press itself changes
 * nothing.
 */
using Evtero.Components;
using Evtero.Events;

namespace Evtero.Scene.V2.Widgets
{
    public class CheckBox : AbstractButton
    {
        public CheckBox(Game game) : base(game)
        {
        }

        protected override void OnTouch(AbstractTouchEvent e)
        {
            UpEvent upEvent = e as UpEvent;
            if (upEvent != null && IsInPoint(upEvent.UpTouch.Location))
            {
                Down = !Down;
                DoClick();
            }
            base.OnTouch(e);
        }
    }
}
