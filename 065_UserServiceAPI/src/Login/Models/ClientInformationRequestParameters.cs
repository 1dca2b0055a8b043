/*
 * Holds the seven client descriptors that each login and refresh request sends, and checks that
 * none of them is null or empty. LoginRequestBody and RefreshRequestBody inherit these fields and
 * copy them from a caller's instance.
 */
namespace UserService.API.Login.Models
{
    public class ClientInformationRequestParameters
    {
        public string clientType;
        public string clientVersion;
        public string clientLanguage;
        public string timeZone;
        public string platformType;
        public string containerType;
        public string marketType;

        /// <summary>
        /// Checks the fields in a fixed order and reports only the first empty one. With clientType
        /// "x" and every other field empty, it returns false with "clientVersion". On success,
        /// missingParameterName stays null.
        /// </summary>
        internal bool Validate(out string missingParameterName)
        {
            missingParameterName = null;
            if (string.IsNullOrEmpty(clientType))
            {
                missingParameterName = nameof(clientType);
                return false;
            }

            if (string.IsNullOrEmpty(clientVersion))
            {
                missingParameterName = nameof(clientVersion);
                return false;
            }

            if (string.IsNullOrEmpty(clientLanguage))
            {
                missingParameterName = nameof(clientLanguage);
                return false;
            }

            if (string.IsNullOrEmpty(timeZone))
            {
                missingParameterName = nameof(timeZone);
                return false;
            }

            if (string.IsNullOrEmpty(platformType))
            {
                missingParameterName = nameof(platformType);
                return false;
            }

            if (string.IsNullOrEmpty(containerType))
            {
                missingParameterName = nameof(containerType);
                return false;
            }

            if (string.IsNullOrEmpty(marketType))
            {
                missingParameterName = nameof(marketType);
                return false;
            }

            return true;
        }
    }
}
