/*
 * Fixed networking settings held as static readonly integers, which are read at run time instead
 * of being compiled into callers as constants are.
 */
namespace Communicator.Core
{
    public static class Networking
    {
        #region Public Fields

        public static readonly int TcpPort = 6868;
        public static readonly int ConnectionTimeout = 1000;
        public static readonly int Retries = 15;
        public static readonly int RetryTimeout = 2000;
        public static readonly int ClientIOTimeout = 100000;

        #endregion Public Fields
    }
}
