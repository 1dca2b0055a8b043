using System;
using System.Runtime.InteropServices;

namespace Core.Utils {
    /// <summary>
    /// Creates an IDisposable instance that can call a compiled Action as its Dispose implementation.
    /// </summary>
    [StructLayout(LayoutKind.Auto)] public sealed class Disposable : IDisposable {
        public Disposable(Action action) {
            if (action == null) throw new ArgumentNullException("action");
            _action = action;
        }

        /// <summary>
        /// Shared no-op instance; disposing it has no effect and may be repeated.
        /// </summary>
        public static readonly Disposable NullDisposable = new Disposable(() => { });
        private readonly System.Action _action;

        /// <summary>
        /// No guard against repeat calls: each Dispose runs the action again.
        /// </summary>
        public void Dispose() { _action(); }
    }

    /// <summary>
    /// Composes multiple disposables into one object which, when disposed, will call every
    /// composed object's Dispose method.
    /// </summary>
    [StructLayout(LayoutKind.Auto)] public class CompositeDisposable : IDisposable {
        /// <summary>
        /// Holds the array as passed, so later changes by the caller to it are seen here.
        /// </summary>
        private readonly IDisposable[] _disposables;

        public CompositeDisposable(params IDisposable[] disposables) {
            _disposables = disposables;
        }

        public void Dispose() {
            // Disposes in array order; an exception stops the remaining ones from being disposed.
            foreach (var disposable in _disposables)
                disposable.Dispose();
        }
    }
}
