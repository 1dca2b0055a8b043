namespace ElleZo
{
    using System.Threading.Tasks;

    /// <summary>
    /// Signs the player in through the ElleZo widget and keeps the session it returns.
    /// </summary>
    public interface IElleZo
    {
        Task<ElleZoId> Authenticate();

        Task<ElleZoId> OpenCustomPage(string pageId, string payload);

        Task Logout();
    }
}
