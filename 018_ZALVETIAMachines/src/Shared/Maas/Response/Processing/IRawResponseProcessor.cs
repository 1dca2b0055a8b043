namespace ZALVETIA.Machines.Shared.Maas.Response.Processing
{
    /// <summary>
    /// Handles a server's answer got outside a route's request (a wheel's spin) as the answer of the
    /// route named where that route answers its kind; else the route named is the one asked next.
    /// </summary>
    public interface IRawResponseProcessor
    {
        void ProcessResponse(string route, object response);
    }
}
