using System.Threading.Tasks;
using HttpListener.Contract.Context;

namespace HttpListener.Contract
{
    /// <summary>
    /// Receives HTTP requests one context at a time; Stop releases it.
    /// </summary>
    public interface IHttpListener
    {
        bool IsListening { get; }

        void Start();

        void Stop();

        Task<IHttpContext> GetContextAsync();
    }
}
