using Telrania.Http.Response;
using Melretix.Api.Exceptions;

namespace Melretix.Missions.Exceptions
{
    /// <summary>
    /// An error answer of the missions server, with the code and message from its body.
    /// </summary>
    public class MissionServiceException : ApiResponseException
    {
        public MissionServiceException(string code, string message, HttpResponse response)
            : base(response, message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
