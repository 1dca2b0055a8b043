using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Messaging;
using Telrania.Serialization.NewtonsoftJson;
using UserService;

namespace Slots.Common.Messaging
{
    /// <summary>
    /// The lobby's messaging: once the player has signed in, a messaging client (039) is matched at the address
    /// the dynamic config's servers:messaging_url gives, with the player's session token, and keeps the player's
    /// queue open over web sockets; no part of the program subscribes to a message yet.
    /// </summary>
    public class LantavexMessagingService : ILantavexMessagingService, IDisposable
    {
        /// <summary>The wait before a lost connection is tried again (invented: no file gives one).</summary>
        private const int ReconnectRetryDelayMs = 5000;

        private readonly MessagingClient _client;
        private string _sessionToken;

        public LantavexMessagingService(IUserServiceFacade userService, string matchingUrl, Func<HttpClient> httpClientFactory)
        {
            userService.SessionTokenUpdated += token => _sessionToken = token;
            var clientInfo = new Nucleus.Dto.ClientInfo(GetType().Assembly.GetName().Version?.ToString(), RuntimeInformation.FrameworkDescription,
                "Android", Environment.OSVersion.VersionString);
            _client = new MessagingClientFactory(new JsonDtoFormatter(), httpClientFactory).Create(matchingUrl,
                _ => Task.FromResult(new Dictionary<string, string> { ["sessionToken"] = _sessionToken }),
                new MessagingClientSettings(clientInfo, ReconnectRetryDelayMs));
        }

        /// <summary>Connects the player's queue.</summary>
        public Task StartAsync() => _client.Start();

        public void Dispose() => _ = _client.DisposeAsync();
    }
}
