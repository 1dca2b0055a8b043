using System;
using System.Threading.Tasks;
using HttpListener.Contract;
using HttpListener.Contract.Context;

namespace HttpListener
{
    public class HttpListenerAdapter : IHttpListener, IDisposable
    {
        private readonly System.Net.HttpListener _httpListener;
        private string _baseUrl;

        public HttpListenerAdapter(string host, int port)
        {
            _httpListener = new System.Net.HttpListener();
            _baseUrl = $"http://{host}:{port}/";
            // HttpListener requires prefixes to end with "/".
            _httpListener.Prefixes.Add(_baseUrl);
        }

        public async Task<IHttpContext> GetContextAsync()
        {
            try
            {
                var result = await _httpListener.GetContextAsync();
                return new HttpContext(result);
            }
            catch (Exception e)
            {
                // Any failure while waiting, including a closed listener, surfaces as
                // HttpListenerException.
                throw new HttpListenerException("Failed to get http context.", e);
            }
        }

        public bool IsListening => _httpListener.IsListening;
        public void Start()
        {
            _httpListener.Start();
        }

        public void Stop()
        {
            // Close also disposes the listener, so it cannot be started again after Stop.
            _httpListener.Close();
        }

        public void Dispose()
        {
            _httpListener.Close();
        }
    }
}
