/*
 * Tests the sign-in rules of FacadeBase through a scripted subclass whose user ids and failures
 * the test sets in advance. The tests cover relogin after a refused call, refusal while signed
 * out, detection of a different user signing in, and app event name validation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Facebook.Common;
using Facebook.Common.Exceptions;
using Facebook.Common.Model;

namespace Core.Tests
{
    public class FacebookCommonTests
    {
        /// <summary>
        /// A facade over a scripted sign-in: each authentication takes the next user id.
        /// </summary>
        private class Facade : FacadeBase
        {
            /// <summary>
            /// Each authentication dequeues the next id. An empty queue raises a user-cancelled
            /// exception.
            /// </summary>
            public readonly Queue<string> Users = new Queue<string>();
            public int Logouts;
            public int RefusedCalls;
            public bool RefuseLogin;

            protected override Task LogoutInternal()
            {
                Logouts++;
                return Task.CompletedTask;
            }

            protected override Task<FacebookUser> AuthenticateInternal(string[] permissions, bool ignoreCachedToken = false)
            {
                if (RefuseLogin)
                    throw new FacebookUnauthorizedCallException("refused");
                if (Users.Count == 0)
                    throw new FacebookUserCancelledException("cancelled");
                return Task.FromResult(new FacebookUser(Users.Dequeue()));
            }

            protected override Task<FacebookUser> GetMeInternal(string[] userFields)
            {
                // The post-decrement means a value of 1 refuses exactly one call and leaves 0.
                // Later calls take it below zero and succeed.
                if (RefusedCalls-- > 0)
                    throw new FacebookUnauthorizedCallException("token expired");
                return Task.FromResult(new FacebookUser("me"));
            }
        }

        [Fact]
        public async Task AnExpiredTokenLeadsToARelogin()
        {
            var facade = new Facade();
            facade.Users.Enqueue("1");
            // Two copies of "1": one for the first sign-in and one for the relogin after the
            // refused call, so the user stays the same.
            facade.Users.Enqueue("1");
            await facade.Authenticate();
            facade.RefusedCalls = 1;

            var me = await facade.GetMe();

            Assert.Equal("me", me.Id);
            // The relogin is expected to sign out once before authenticating again.
            Assert.Equal(1, facade.Logouts);
        }

        [Fact]
        public async Task CallsAreRefusedWhenSignedOutOrAnotherUserSignedIn()
        {
            var facade = new Facade();
            await Assert.ThrowsAsync<FacebookUnauthorizedCallException>(() => facade.GetMe());

            facade.Users.Enqueue("1");
            facade.Users.Enqueue("2");
            await facade.Authenticate();
            facade.RefusedCalls = 1;
            // The relogin returns "2" instead of "1", so the call fails as a user change. The
            // repeated call also fails that way, even though the token is no longer refused.
            await Assert.ThrowsAsync<FacebookUserChangedException>(() => facade.GetMe());
            await Assert.ThrowsAsync<FacebookUserChangedException>(() => facade.GetMe());

            facade.RefusedCalls = 1;
            facade.Users.Enqueue("2");
            await facade.Authenticate();
            // Only one id is queued and the sign-in uses it, so the relogin after the refused call
            // finds none. The original unauthorized error is expected.
            await Assert.ThrowsAsync<FacebookUnauthorizedCallException>(() => facade.GetMe());
        }

        [Fact]
        public async Task ARefusedSignInLeavesTheFacadeSignedOut()
        {
            var facade = new Facade();
            facade.Users.Enqueue("1");
            await facade.Authenticate();

            facade.RefuseLogin = true;
            await Assert.ThrowsAsync<FacebookUnauthorizedCallException>(() => facade.Authenticate());
            await Assert.ThrowsAsync<FacebookUnauthorizedCallException>(() => facade.GetMe());

            facade.RefuseLogin = false;
            facade.Users.Enqueue("2");
            // After the refused sign-in, "1" is still expected to be the known user, so signing in
            // as "2" is reported as a change.
            await Assert.ThrowsAsync<FacebookUserChangedException>(() => facade.Authenticate());
        }

        [Fact]
        public void EventNamesAreValidated()
        {
            var validator = new AppEventValidator();

            // 40 characters is accepted and 41 is not. Empty names, null, and names starting with
            // a space or hyphen are also refused.
            validator.ValidateNameAndThrow(new string('a', 40));
            foreach (var bad in new[] { null, "", " spin", "-spin", new string('a', 41) })
            {
                Assert.Throws<ArgumentException>(() => validator.ValidateNameAndThrow(bad));
            }
        }
    }
}
