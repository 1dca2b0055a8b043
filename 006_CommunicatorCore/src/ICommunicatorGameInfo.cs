namespace Communicator.Core
{
    using System.Threading.Tasks;

    /// <summary>
    /// User information retriever
    /// </summary>
    public interface ICommunicatorGameInfo
    {
        /// <summary>
        /// Fill user info
        /// </summary>
        Task FillUserInfo(UserInfo ui);
    }
}
