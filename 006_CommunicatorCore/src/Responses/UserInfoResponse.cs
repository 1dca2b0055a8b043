/*
 * Adds a UserInfo payload to the Result and Message inherited from AckResponse.
 */
namespace Communicator.Core.Responses
{
    public class UserInfoResponse : AckResponse
    {
        public UserInfoResponse()
            : base()
        {
        }

        public UserInfo UserInfo { get; set; }
    }
}
