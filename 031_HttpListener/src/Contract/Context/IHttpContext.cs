namespace HttpListener.Contract.Context
{
    /// <summary>
    /// One request and the response to it; Flush sends the response.
    /// </summary>
    public interface IHttpContext
    {
        HttpRequest Request { get; }

        HttpResponse Response { get; }

        void Flush();
    }
}
