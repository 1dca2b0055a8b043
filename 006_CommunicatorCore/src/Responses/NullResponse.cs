namespace Communicator.Core.Responses
{
    /// <summary>
    /// Plug response
    /// </summary>
    public class NullResponse
    {
    }
}
