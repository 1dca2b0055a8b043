/*
 * Turns touch events into a toggle while it is enabled. Each up that ends inside the box flips
 * Down, which raises StateChanged, and then raises Up. All events still reach the base handler.
 */
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V1.Widgets
{
	public class CheckBox : AbstractButton
	{
		#region Construct
		public CheckBox(Game game, IContentManager contentManager)
			: base(game, contentManager)
		{
		}
		#endregion

		#region Protected
		protected override void OnTouch(Evtero.Events.AbstractTouchEvent e)
		{
			if (Enable)
			{
				if (e is Evtero.Events.UpEvent)
				{
					Evtero.Events.UpEvent ue = e as UpEvent;
					if (this.IsInPoint(ue.UpTouch.Location))
					{
						Down = !Down;
						DoUp(ue.Touch, ue.UpTouch);
					}
				}
				base.OnTouch(e);
			}
		}
		#endregion
	}
}
