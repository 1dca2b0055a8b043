namespace Core.Http
{
    /// <summary>
    /// The HTTP clients' factory that the lobby hands to the contest panel with its other services.
    /// </summary>
    public class HttpClientFactory
    {
    }
}
