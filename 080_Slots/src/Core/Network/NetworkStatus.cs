namespace Core.Network
{
    public class NetworkStatus
    {
        public NetworkStatus(NetworkConnection connection)
        {
            Connection = connection;
        }

        public NetworkConnection Connection { get; }
    }
}
