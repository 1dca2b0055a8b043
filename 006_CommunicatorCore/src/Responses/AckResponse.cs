/*
 * Acknowledgement carrying an integer Result code and a Message. IsOk is true only when Result is
 * 0, so a default-constructed instance already reports IsOk.
 */
namespace Communicator.Core.Responses
{
    public class AckResponse
    {
        public AckResponse() { }
        public AckResponse(int code, string message)
        {
            Result = code;
            Message = message;
        }
        public string Message { get; set; }

        public int Result { get; set; }

        /// <summary>
        /// Register ok
        /// </summary>
        public bool IsOk
        {
            get { return Result == 0; }
        }
    }
}
