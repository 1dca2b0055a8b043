/*
 * Generic popup base that reports a typed result through the Close event. The close button and
 * back navigation both close with default(T). A cancelled close token and disposal run only the
 * OnClosing hook and raise no event.
 */
using System;
using System.Threading;
using Evtero;
using Evtero.Ext;
using Slots.Common;
using Evtero.Content;
using Evtero.Scene.V2;

namespace ZALVETIA.Common.UserInterface.Popups
{
	public class Popup<T> : Popup, IPopup<T>, IViewContext
	{
		protected Popup(SlotsGame game, IHierarchicContentManager contentManager)
			: base(game, contentManager)
		{
		}

		public event Action<T> Close;

		protected void DoClose(T result)
		{
			Log.Info("Closing " + GetType().Name + "...");
			OnClosing();

			var handler = Close;
			if(handler != null)
			{
				handler(result);
			}
		}

		protected virtual void OnClosing()
		{
		}

		protected override void OnClosePopupClicked()
		{
			DoClose(default(T));
		}

		public CancellationTokenRegistration SetCloseToken(CancellationToken cancellationToken)
		{
			return cancellationToken.Register(OnClosing);
		}

		public override bool OnNavigateBack()
		{
			OnClosePopupClicked();
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Subscribers are dropped before OnClosing, so disposal never raises Close.
				// OnClosing still runs, so an override can see it again after DoClose or a
				// cancelled token has already called it.
				Close = null;
				OnClosing();
			}
			base.Dispose(disposing);
		}

		bool IViewContext.IsDisposed { get { return IsDisposed; } }
	}
}
