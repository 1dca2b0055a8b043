/*
 * Lets async code hop onto an AndroidView's game thread: awaiting a view, or the description from
 * SwitchContext.To, yields an AndroidViewAwaiter. The await finishes inline only when the caller
 * already runs on the view's game thread and forceAsync is false. Otherwise OnCompleted queues the
 * continuation through the view's RunOnRenderThreadAsync.
 */
using System;
using System.Runtime.CompilerServices;

namespace Evtero.Platform.Android {
	public class AndroidViewAwaiter : INotifyCompletion {
		private readonly AndroidView _view;
		private readonly bool _forceAsync;

		public AndroidViewAwaiter(AndroidView view, bool forceAsync) {
			_view = view;
			_forceAsync = forceAsync;
		}

		#region Implementation of INotifyCompletion

		/// <summary>
		/// Both conditions must hold. With forceAsync set, even a caller already on the game thread
		/// is queued instead of continuing synchronously.
		/// </summary>
		public bool IsCompleted => !_forceAsync && _view.GameThreadEnvironment.ManagedThreadId == Environment.CurrentManagedThreadId;

		public void OnCompleted(Action action) {
			_view.RunOnRenderThreadAsync(action);
		}

		/// <summary>
		/// The switch carries no value, so there is nothing to return or rethrow.
		/// </summary>
		public void GetResult() { }

		#endregion
	}

	public static class SwitchContext {
		public static AndroidViewAwaiterDescription To(AndroidView view, bool forceAsync = false) {
			return new AndroidViewAwaiterDescription {View = view, ForceAsync = forceAsync};
		}

		public static AndroidViewAwaiter GetAwaiter(this AndroidViewAwaiterDescription description) {
			return new AndroidViewAwaiter(description.View, description.ForceAsync);
		}

		/// <summary>`await view` continues on the view's game thread, as `await To(view)` does.</summary>
		public static AndroidViewAwaiter GetAwaiter(this AndroidView view) => new AndroidViewAwaiter(view, false);

		/// <summary>`await environment` continues on the environment's thread, as `await Evtero.Threading.SwitchContext.To(environment)` does.</summary>
		public static Evtero.Threading.ThreadEnvironmentAwaiter GetAwaiter(this Evtero.Threading.IThreadEnvironment environment) =>
			new Evtero.Threading.ThreadEnvironmentAwaiter(environment, false);
	}
}
