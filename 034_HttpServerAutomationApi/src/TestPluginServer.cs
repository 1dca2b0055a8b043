/*
 * Wraps a SimpleTestServer whose routes come from test plugins and whose failures become JSON 500
 * responses. The constructor merges the handlers of every plugin into one collection, picks the
 * listen host from the platform and passes InternalServerError as the error callback. Start and
 * Stop forward to the inner server only when the running flag changes.
 */
using System;
using System.Collections.Generic;
using HttpListener.Contract;
using HttpListener.Contract.HttpCommands;
using HttpServer.AutomationApi.Exceptions;
using HttpServer.AutomationApi.Plugins;
using HttpServer.AutomationApi.Response;
using HttpServer.Exceptions;
using HttpServer.HttpCommands;
using HttpServer.Response;

namespace HttpServer.AutomationApi
{
    public class TestPluginServer
    {
        private readonly SimpleTestServer _server;
        private readonly IInternalErrorMessageProvider _internalErrorMessageProvider;

        /// <summary>
        /// Set before forwarding, so repeated Start or Stop calls reach the inner server once per
        /// change.
        /// </summary>
        private bool _isRunning;

        public TestPluginServer(
            IHttpListenerFactory httpListenerFactory,
            HostingPlatform hostPlatform,
            int port,
            IJsonConverter converter,
            params ITestPlugin[] testPlugins)
        {
            // Arguments are evaluated first, so a duplicate command or an unmapped platform throws
            // before any server is built.
            _server = new SimpleTestServer(
                GetLockalhost(hostPlatform),
                port,
                CreateHandlersForLocalServer(testPlugins),
                httpListenerFactory,
                converter,
                InternalServerError);

            _internalErrorMessageProvider = new ApiErrorMessageProvider();
        }

        /// <summary>
        /// Start test server
        /// </summary>
        public void Start()
        {
            if (!_isRunning)
            {
                _isRunning = true;
                _server.Start();
            }
        }

        /// <summary>
        /// Stop test server
        /// </summary>
        public void Stop()
        {
            if (_isRunning)
            {
                _isRunning = false;

                _server.Stop();
            }
        }

        /// <summary>
        /// Plugins register in array order, so a command repeated later is reported with the later
        /// plugin's type; an empty array gives an empty collection.
        /// </summary>
        private IHttpCommandHandler CreateHandlersForLocalServer(ITestPlugin[] testPlugins)
        {
            HttpCommandHandlerCollection commandHandler = new HttpCommandHandlerCollection();

            foreach (var plugin in testPlugins)
            {
                foreach (KeyValuePair<HttpCommand, IHttpCommandHandler> pair in plugin.GetHandlersForRegistration())
                {
                    try
                    {
                        commandHandler.AddHandler(pair.Key, pair.Value);
                    }
                    catch (CommandAlreadyRegistredException)
                    {
                        throw new PluginRegistrationException(pair.Key, plugin.GetType());
                    }
                }
            }

            return commandHandler;
        }

        /// <summary>
        /// Every listed platform except Win32LocalHost listens on the wildcard host; an undefined
        /// value such as (HostingPlatform)7 throws.
        /// </summary>
        private string GetLockalhost(HostingPlatform platform)
        {
            switch (platform)
            {
                case HostingPlatform.Win32:
                case HostingPlatform.UWP:
                case HostingPlatform.Android:
                case HostingPlatform.IOS:
                    return "*";
                case HostingPlatform.Win32LocalHost:
                    return "localhost";
            }

            throw new LocalHostIsNotDefinedException(platform);
        }

        private void InternalServerError(ITestContext context, Exception error)
        {
            // Code -1 marks an internal failure inside the 500 response; uuid stays unset.
            ResponseBase responseBase = new ResponseBase
            {
                code = -1,
                message = _internalErrorMessageProvider.GetStringFor(error)
            };

            context.SendAsJson(responseBase, 500);
        }
    }
}
