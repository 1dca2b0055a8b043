/*
 * Serializes every operation on a login session through a one-slot semaphore and tracks whether a
 * user is logged in and whether re-authentication is required. ExecuteRaw only holds the lock,
 * while Execute also rejects calls before login or while a user change is pending. When Execute's
 * call fails as unauthorized, it logs out, re-authenticates against the previous user and retries.
 * Derived classes supply the real login, logout and profile fetch.
 */
using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Facebook.Common.Exceptions;
using Facebook.Common.Model;
using XLog;

namespace Facebook.Common
{
	public abstract class FacadeBase
	{
		private static readonly Logger Log = LogManager.Default.GetLogger("FacebookFacade");

		/// <summary>
		/// A count of one makes this a mutex, and SemaphoreSlim is not reentrant, so code running
		/// inside Execute or ExecuteRaw must not call a public method here or it waits forever.
		/// </summary>
		private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);
		private bool _loggedIn;
		/// <summary>
		/// Set when authentication returns a different user id, and it stays set until Authenticate
		/// completes without a change, blocking every Execute call meanwhile.
		/// </summary>
		private bool _pendingAuthentication;

		private FacebookUser _me;

		public Task<FacebookUser> Authenticate(string[] permissions = null, bool ignoreCachedToken = false)
		{
			return ExecuteRaw(() => AuthenticateInternal(_me, permissions, ignoreCachedToken));
		}

		public Task<FacebookUser> GetMe(string[] userFields = null)
		{
			return Execute(() => GetMeImpl(userFields));
		}

		public async Task Logout()
		{
			await ExecuteRaw(LogoutImpl);
		}

		private async Task<FacebookUser> GetMeImpl(string[] userFields)
		{
			_me = await GetMeInternal(userFields);
			return _me;
		}

		protected async Task Execute(Func<Task> func)
		{
			await Execute(async () =>
			{
				await func();
				return Unit.Nothing;
			});
		}

		protected async Task<T> Execute<T>(Func<Task<T>> func)
		{
			await _semaphore.WaitAsync();
			try
			{
				// If we are not logged in then we are bitching and noping!
				if (!_loggedIn)
					throw new FacebookUnauthorizedCallException("Not logged in");
				if (_pendingAuthentication)
					throw new FacebookUserChangedException("Authenticate should be called before any other call");

				// Each unauthorized failure costs one logout and re-authentication before
				// retrying. The loop ends only when func succeeds or re-authentication throws,
				// including a user-change exception.
				while (true)
				{
					try
					{
						// Get.
						return await func();
					}
					catch (FacebookUnauthorizedCallException)
					{
					}

					// An authorization exception occured, trying to authoreeze...
					Log.Info("User unauthorized. Trying to relogin.");

					try
					{
						// We want to reauthenticate.
						var oldMe = _me;

						// Logout.
						await LogoutInternal();

						// ReAuth.
						_me = await AuthenticateInternal(oldMe);
					}
					catch (FacebookUserCancelledException)
					{
						// User does not want to relogin.
						Log.Info("User canceled relogin.");
						// Cancellation is reported with the same exception type as an expired
						// session, so callers handle both alike.
						throw new FacebookUnauthorizedCallException("Authorization canceled");
					}

					// Retry the call if success.
				}
			}
			finally
			{
				_semaphore.Release();
			}
		}

		protected abstract Task LogoutInternal();

		protected async Task<FacebookUser> AuthenticateInternal(FacebookUser oldMe, string[] permissions = null,
			bool ignoreCachedToken = false)
		{
			try
			{
				_me = await AuthenticateInternal(permissions, ignoreCachedToken);
			}
			catch (FacebookUnauthorizedCallException e)
			{
				// Logout...
				_loggedIn = false;
				// _loggedIn is cleared first so later Execute calls fail fast. Capture rethrows
				// with the original stack trace.
				await LogoutInternal();
				// ...and rethrow.
				ExceptionDispatchInfo.Capture(e).Throw();
			}

			// We are logged in!
			_loggedIn = true;
			// Clear pending auth number.
			_pendingAuthentication = false;

			// Check if there is a change!
			if (oldMe != null && _me != null && oldMe.Id != _me.Id)
			{
				// If the previous id is "1" and the new id is "2", _me and _loggedIn already hold
				// the new user, but the pending flag blocks Execute until Authenticate runs again.
				const string message = "User changed during authentication.";
				Log.Warn(message);
				Log.Debug($"User changed from [{oldMe}] to [{_me}]");
				// User changed...
				_pendingAuthentication = true;
				throw new FacebookUserChangedException(message);
			}

			return _me;
		}

		protected abstract Task<FacebookUser> AuthenticateInternal(string[] permissions, bool ignoreCachedToken = false);

		protected async Task ExecuteRaw(Func<Task> func)
		{
			await _semaphore.WaitAsync();
			try
			{
				await func();
			}
			finally
			{
				_semaphore.Release();
			}
		}

		protected async Task<T> ExecuteRaw<T>(Func<Task<T>> func)
		{
			await _semaphore.WaitAsync();
			try
			{
				return await func();
			}
			finally
			{
				_semaphore.Release();
			}
		}

		protected abstract Task<FacebookUser> GetMeInternal(string[] userFields);

		private async Task LogoutImpl()
		{
			// State is cleared before the derived logout, so a throwing LogoutInternal still
			// leaves the facade logged out.
			_me = null;
			_loggedIn = false;
			_pendingAuthentication = false;
			await LogoutInternal();
		}
	}
}
