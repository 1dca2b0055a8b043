using System.Collections.Generic;
using Slots.Common.Authentication.Model;

namespace Slots.Common.Authentication.Flow
{
    /// <summary>
    /// What each sign-in step reports beside the platform's own details: the credential of the way
    /// the user signs in, the device's carrier and user agent, the install's tracking id and the
    /// seconds since the game was reloaded and resumed.
    /// </summary>
    public class LoginTrackingBaseParams
    {
        /// <summary>
        /// The credential kept for each way of signing in (the user's id there).
        /// </summary>
        public IDictionary<AuthenticationState, string> Credentials { get; } = new Dictionary<AuthenticationState, string>();

        public string Carrier { get; set; }

        public string UserAgent { get; set; }

        public string AppFlyerId { get; set; }

        public double ReloadElapsed { get; set; }

        public double ResumeElapsed { get; set; }

        public CredentialParams GetCredentialParams(AuthenticationState state)
        {
            Credentials.TryGetValue(state, out var value);
            return new CredentialParams(state.ToString(), value);
        }

        public sealed class CredentialParams
        {
            public CredentialParams(string credentialType, string credentialValue)
            {
                CredentialType = credentialType;
                CredentialValue = credentialValue;
            }

            public string CredentialType { get; }

            public string CredentialValue { get; }
        }
    }
}
