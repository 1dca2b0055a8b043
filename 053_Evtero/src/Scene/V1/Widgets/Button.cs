/*
 * Turns touch events into a push button while it is enabled. A touch presses it, a move keeps it
 * pressed only while inside its area, and a cancel releases it. An up on a pressed button releases
 * it and raises Up with the starting and ending touches.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V1.Widgets
{
	public class Button : AbstractButton
	{
		#region Construct
		public Button(Game game, IContentManager contentManager)
			: base(game, contentManager)
		{
		}
		#endregion

		#region Protected
		protected override void OnTouch(Evtero.Events.AbstractTouchEvent e)
		{
			if (Enable)
			{
				if (e is Evtero.Events.TouchEvent)
					Down = true;
				else if (e is Evtero.Events.CancelTouchEvent)
					Down = false;
				else if (e is Evtero.Events.MoveEvent)
				{
					Evtero.Events.MoveEvent me = e as MoveEvent;
					if (IsInPoint(me.MoveTouch.Location) == false)
						Down = false;
					else
						Down = true;
				}
				else if (e is Evtero.Events.UpEvent && Down == true)
				{
					Evtero.Events.UpEvent ue = e as UpEvent;
					Down = false;
					DoUp(ue.Touch, ue.UpTouch);
				}
				base.OnTouch(e);
			}
		}
		#endregion
	}
}
