using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Messaging;
using Messaging.Confirmation;
using Nucleus.Delivery;
using Nucleus.Dto;
using StandIns;
using Telrania.Serialization.NewtonsoftJson;

namespace Servers.Tests
{
    public class MessagingTests
    {
        public class BonusDto
        {
            /// <summary>
            /// A public field named as in the published JSON, so {"Amount":25} fills it with 25.
            /// </summary>
            public int Amount;
        }

        private sealed class Confirmations : IMessagingConfirmationObserver
        {
            /// <summary>
            /// RunContinuationsAsynchronously keeps the awaiting test from resuming inside the
            /// client's callback.
            /// </summary>
            public readonly TaskCompletionSource<string> Confirmed = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            public void MessageReceived(string messageId) { }
            public void MessageConfirmed(string messageId) => Confirmed.TrySetResult(messageId);
            public void Flush(bool leaveLatest = true) { }
        }

        [Fact]
        public async Task TheClientSubscribesReceivesAMessageAndItsConfirmationIsDelivered()
        {
            await using var server = await MessagingServer.StartAsync(0);
            var confirmations = new Confirmations();
            // The token delegate ignores its argument and always returns the same one-entry
            // dictionary.
            var client = new MessagingClientFactory(new JsonDtoFormatter(), confirmationObserver: confirmations).Create(server.MatchingUrl,
                token => Task.FromResult(new Dictionary<string, string> { ["sessionToken"] = "session-1" }),
                new MessagingClientSettings(new ClientInfo("1.0", "net", "linux", "6"), reconnectRetryDelayMs: 200, deliveryStrategyType: DeliveryStrategyType.Multiple));
            var handled = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.Subscribe<BonusDto>("Bonus", (dto, confirm) =>
            {
                handled.TrySetResult(dto.Amount);
                // confirm must be called for a confirmation to go out, and the observer below
                // waits for it.
                confirm();
            });

            await client.Start().WaitAsync(TimeSpan.FromSeconds(20));
            // Publish is expected to return 1 with a single client subscribed.
            Assert.Equal(1, await server.Publish("Bonus", "{\"Amount\":25}", explicitConfirmation: true));

            Assert.Equal(25, await handled.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            var confirmed = await confirmations.Confirmed.Task.WaitAsync(TimeSpan.FromSeconds(20));
            // The confirmed id must appear in the body of a SEND frame the server received, so the
            // confirmation actually went over the connection.
            Assert.Contains(server.Received, f => f.Command == "SEND" && f.Body.Contains(confirmed));
            await client.DisposeAsync().WaitAsync(TimeSpan.FromSeconds(20));
        }
    }
}
