namespace ApiCommunication.API.Infra.Communicators
{
    /// <summary>
    /// One of the servers the game talks to, known by its base address.
    /// </summary>
    public interface IServerCommunicator
    {
        string ServerUrl { get; }
    }
}
