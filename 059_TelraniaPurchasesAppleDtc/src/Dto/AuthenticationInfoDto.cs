/*
 * Shape of the JSON decoded from the auth token prefix; the SDK reads only userId.
 */
using System;

namespace Telrania.Purchases.AppleDtc.Dto
{
    [Serializable]
    internal class AuthenticationInfoDto
    {
        public string userId;
        public string sessionId;
    }
}
