namespace ZALVETIA.Machines.Shared.Maas.Response.Processing
{
    /// <summary>
    /// Handles a server's answer got outside a route's request as the answer of the route named.
    /// </summary>
    public interface IRawResponseProcessor
    {
        void ProcessResponse(string route, object response);
    }
}
