/*
 * Wraps the connect type string returned by the external connect call, stored exactly as received.
 */
namespace UserService.Registration.External
{
    public class ConnectResult
    {
        public string ConnectType { get; }

        public ConnectResult(string connectResult)
        {
            ConnectType = connectResult;
        }
    }
}
