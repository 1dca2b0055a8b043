using System;

namespace Evtero {
	/// <summary>
	/// Base of the engine's owners of native or pooled resources: Dispose runs Dispose(true) once,
	/// and an object that was never disposed gets Dispose(false) from the finaliser, where only
	/// unmanaged memory may be freed.
	/// </summary>
	public abstract class Disposable : IDisposable {
		private int _disposed;

		public bool IsDisposed => _disposed != 0;

		~Disposable() {
			if (System.Threading.Interlocked.Exchange(ref _disposed, 1) == 0) {
				Dispose(false);
			}
		}

		public void Dispose() {
			if (System.Threading.Interlocked.Exchange(ref _disposed, 1) == 0) {
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		}

		protected abstract void Dispose(bool disposing);
	}
}
