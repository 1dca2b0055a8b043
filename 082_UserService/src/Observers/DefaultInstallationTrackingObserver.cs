/*
 * Forwards the outcome of login tracking to two callbacks supplied by the caller.
 */
using System;

namespace UserService.Observers
{
    public class DefaultInstallationTrackingObserver : IInstallationTrackingObserver
    {
        private readonly Action _trackLoginSuccessHandler;
        private readonly Action<Exception> _trackLoginErrorHandler;

        /// <summary>
        /// The success handler may be null, and OnSuccess then does nothing. OnException invokes
        /// the error handler with no null check, so passing null here makes OnException throw
        /// NullReferenceException.
        /// </summary>
        public DefaultInstallationTrackingObserver(Action<Exception> trackLoginErrorHandler, Action trackLoginSuccessHandler = null)
        {
            _trackLoginSuccessHandler = trackLoginSuccessHandler;
            _trackLoginErrorHandler = trackLoginErrorHandler;
        }

        public void OnSuccess()
        {
            _trackLoginSuccessHandler?.Invoke();
        }

        public void OnException(Exception exception)
        {
            _trackLoginErrorHandler.Invoke(exception);
        }
    }
}
