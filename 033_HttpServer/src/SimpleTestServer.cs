/*
 * Runs a background loop that takes contexts from a listener, wraps each in a TestContext and
 * awaits the single command handler for it, so requests are served one at a time. Start and Stop
 * must alternate, and each Start creates a fresh listener and cancellation source, while Stop
 * halts the listener and cancels. An exception from the handler becomes a 500 reply or goes to the
 * optional exception callback.
 */
namespace HttpServer
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Exceptions;
    using HttpCommands;
    using HttpListener.Contract;
    using Response;

    public class SimpleTestServer
    {
        private readonly IHttpCommandHandler _handler;
        private readonly IJsonConverter _converter;
        /// <summary>
        /// Optional; when it is null, a failure gets a 500 reply with a fixed string body.
        /// </summary>
        private readonly Action<ITestContext, Exception> _exceptionHandler;
        private readonly IHttpListenerFactory _httpListenerFactory;
        private readonly string _host;
        private readonly int _port;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _isListening;
        private IHttpListener _httpListener;
        private Task _workerTask;

        public SimpleTestServer(
            string host,
            int port,
            IHttpCommandHandler handler,
            IHttpListenerFactory httpListenerFactory,
            IJsonConverter converter,
            Action<ITestContext, Exception> exceptionHandler = null)
        {
            _handler = handler;
            _converter = converter;
            _exceptionHandler = exceptionHandler;
            _httpListenerFactory = httpListenerFactory;
            _host = host;
            _port = port;
        }

        public void Start()
        {
            if (_isListening)
                throw new HttpServerException("Local HTTP server is already started");

            _isListening = true;
            _httpListener = _httpListenerFactory.CreateListener(_host, _port);
            _httpListener.Start();
            _cancellationTokenSource = new CancellationTokenSource();
            // The token only keeps the loop from starting if it is cancelled first; after that the
            // loop checks it between requests.
            _workerTask = Task.Run(Listen, _cancellationTokenSource.Token);
        }

        public void Stop()
        {
            if (!_isListening)
                throw new HttpServerException("Local HTTP sever is already stopped or not started");

            _isListening = false;
            _httpListener.Stop();
            // Stop does not wait for the loop, which ends once the listener stops reporting
            // IsListening or the loop sees the cancelled token.
            _cancellationTokenSource.Cancel();
        }

        private void InternalServerError(ITestContext context, Exception error)
        {
            if (_exceptionHandler != null)
            {
                _exceptionHandler(context, error);
                return;
            }

            context.SendAsString($"Internal server error", 500);
        }


        private async Task Listen()
        {
            // A thrown HttpListenerException is swallowed and the loop checks IsListening again;
            // any other exception ends the loop task.
            while (_httpListener.IsListening)
                try
                {
                    var context = await _httpListener.GetContextAsync().ConfigureAwait(false);

                    // A context received after cancellation is dropped without a reply.
                    if (_cancellationTokenSource.IsCancellationRequested)
                        break;

                    await ProcessRequest(new TestContext(context, _converter)).ConfigureAwait(false);

                    if (_cancellationTokenSource.IsCancellationRequested)
                        break;
                }
                catch (HttpListenerException)
                {
                }
        }

        private async Task ProcessRequest(ITestContext context)
        {
            try
            {
                // The await lets this catch both synchronous throws and faulted tasks from the
                // handler.
                await _handler.Handle(context);
            }
            catch (Exception e)
            {
                InternalServerError(context, e);
            }

        }
    }
}
