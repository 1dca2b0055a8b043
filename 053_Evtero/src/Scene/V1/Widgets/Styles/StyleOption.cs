/*
 * Base draw-time snapshot: a fixed left-to-right direction and a State of Enabled or None taken
 * from the widget's Enable flag.
 */
namespace Evtero.Scene.V1.Widgets.Styles
{
    public class StyleOption
    {
        public StyleDirection Direction;
        public StyleState State;

        public void InitFrom(Widget widget)
        {
            Direction = StyleDirection.LeftToRight;
            State = widget.Enable ? StyleState.Enabled : StyleState.None;
        }
    }
}
