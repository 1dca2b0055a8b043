/*
 * Wraps another context provider so that its GetAuthenticationContextAsync starts on a given
 * TaskScheduler, intended for the UI, and keeps the first result. StartNew returns a task of a
 * task, which Unwrap flattens, so the await yields the inner provider's context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UserService.Authentication
{
    public class AuthenticationContextProviderUIThreadDecorator<TAuthenticationContext> : IAuthenticationContextProvider<TAuthenticationContext>
        where TAuthenticationContext : class
    {
        private readonly TaskScheduler _uiTaskScheduler;
        private readonly IAuthenticationContextProvider<TAuthenticationContext> _authenticationContextProvider;
        private TAuthenticationContext _context;

        public AuthenticationContextProviderUIThreadDecorator(TaskScheduler uiTaskScheduler, IAuthenticationContextProvider<TAuthenticationContext> authenticationContextProvider)
        {
            _uiTaskScheduler = uiTaskScheduler;
            _authenticationContextProvider = authenticationContextProvider;
        }

        public async Task<TAuthenticationContext> GetAuthenticationContextAsync()
        {
            // Once _context holds a value, the scheduler is skipped; a null result is requested
            // again on the next call.
            _context = _context ?? await Task.Factory.StartNew(new Func<Task<TAuthenticationContext>>(_authenticationContextProvider.GetAuthenticationContextAsync), CancellationToken.None, TaskCreationOptions.None, _uiTaskScheduler).Unwrap();
            return _context;
        }
    }
}
