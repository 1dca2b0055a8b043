/*
 * JSON body sent by both consent calls. GetConsentInfoAsync leaves parameters and versionId unset,
 * while SaveUserConsentAnswerAsync fills every field.
 */
using System.Collections.Generic;

namespace UserService.API.Login.ConsentService.Models
{
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
    internal class ConsentRequestBody
    {
        public string loginToken;
        public string refreshToken;
        public IDictionary<string, object> parameters;
        public int versionId;
        public string clientType;
        public string clientVersion;
    }
}
