/*
 * Error body of a failed user service response; code selects the exception type, and message and
 * incidentId are copied into it.
 */
using System.Diagnostics.CodeAnalysis;

namespace UserService.API
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class UserServiceErrorResponse
    {
        public string code;

        public string message;

        public string incidentId;

        public string supportToken;
    }
}
