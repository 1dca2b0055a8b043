/*
 * Supplies consent-related user data by handing every request to a function given at construction,
 * passing through the first-registration flag, the consent and the cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UserService.Login.Consents.Models;

namespace UserService
{
    public class UserInfoProvider : IUserInfoProvider
    {
        private readonly Func<bool, Consent, CancellationToken, Task<IDictionary<string, object>>> _userInfoFunc;
        public UserInfoProvider(Func<bool, Consent, CancellationToken, Task<IDictionary<string, object>>> userInfoFunc)
        {
            _userInfoFunc = userInfoFunc;
        }
        /// <summary>
        /// Nothing is cached or checked here, so whatever dictionary or exception the delegate
        /// produces reaches the caller unchanged.
        /// </summary>
        public Task<IDictionary<string, object>> GetFilledConsentDataAsync(bool isFirstRegistration, Consent consent, CancellationToken cancellationToken)
        {
            return _userInfoFunc.Invoke(isFirstRegistration, consent, cancellationToken);
        }
    }
}
