/*
 * Wraps another registration strategy so that its RegisterAsync runs inside a Retrier built from
 * the given retry policy. The decorator adds no mapping of its own and returns the wrapped
 * strategy's RegistrationResult unchanged.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.Retriers;
using Melretix.Api.Http;
using Melretix.Threading.Tasks;
using UserService.API.Registration.Facebook.Exceptions;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Registration.Facebook.AccessToken
{
    public class FacebookAccessTokenRegistrationStrategyExecutionPolicyDecorator : IRegistrationStrategy
    {
        private readonly IRegistrationStrategy _decoratedStrategy;
        private readonly IRetrier _retrier;

        public FacebookAccessTokenRegistrationStrategyExecutionPolicyDecorator(IRegistrationStrategy decoratedStrategy, IRetryPolicy retryPolicy)
        {
            _decoratedStrategy = decoratedStrategy;
            // The predicate returns true only for FacebookApiErrorException and
            // RetryableFacebookErrorException; it returns false for every other exception.
            _retrier = new Retrier(retryPolicy, (e) => e is FacebookApiErrorException || e is RetryableFacebookErrorException);
        }

        public async Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // Every attempt reuses the same authenticator and cancellation token, and the token is
            // also handed to the retrier.
            return await _retrier.ExecuteAsync(async () => await _decoratedStrategy.RegisterAsync(authenticator, cancellationToken).ConfigureAwaitSafe(), cancellationToken).ConfigureAwaitSafe();
        }
    }
}
