/*
 * Runs a local test HTTP server that answers the EPayments and transaction endpoints from canned
 * replies. Each path has a queue of replies: the constructor presets them for a successful
 * transaction with ticket 42, and tests replace them through Answer. Handle serves the queue
 * matching the request path without its query string, and To reads back the requests a path
 * received. Form splits a query or form body into decoded values, and Eventually polls a condition
 * for work left running in the background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Http.Tests;

namespace Payments.Tests
{
    /// <summary>
    /// The payment gateway of a test on 127.0.0.1: answers by path, a route's answer settable per
    /// test, and keeps what it was asked.
    /// </summary>
    public sealed class PaymentsServer : IDisposable
    {
        /// <summary>
        /// Matches the ticket written into the canned create and status replies and into the status
        /// and acknowledge paths.
        /// </summary>
        public const long Ticket = 42;

        private readonly TestServer _server;
        /// <summary>
        /// Keyed by path without query; Answer and Handle both lock it so a test can replace
        /// replies while the server is answering.
        /// </summary>
        private readonly Dictionary<string, Queue<string>> _answers = new Dictionary<string, Queue<string>>();

        public PaymentsServer()
        {
            // Presets are filled before the server is created, so a request never meets an empty
            // table.
            Answer("/epayments-api/public/pras-token", TestServer.Reply(200, "{\"result\":{\"authToken\":\"pras-1\"}}"));
            Answer("/transaction-service/public/transaction/create", Result("{\"status\":\"OK\",\"transactionTicket\":42}"));
            Answer("/epayments-api/public/transaction/update", Status("IN_PROCESS"));
            Answer("/ips-api/public/v2/transaction/update", Status("OK"));
            Answer("/transaction-service/public/transaction/42/status", Status("OK"));
            Answer("/transaction-service/public/transaction/42/client/acknowledge", TestServer.Reply(200, "{}"));
            Answer("/transaction-service/public/transaction/status/cancel", TestServer.Reply(200, "{}"));
            _server = new TestServer(Handle);
        }

        public string Url => _server.Url;

        /// <summary>
        /// Wraps a result in the gateway envelope with status 200; Result("{}") gives
        /// {"resultCode":0,"result":{}}.
        /// </summary>
        public static string Result(string result) => TestServer.Reply(200, "{\"resultCode\":0,\"result\":" + result + "}");

        /// <summary>
        /// A transaction with the given status and fixed details under ticket 42.
        /// </summary>
        public static string Status(string status) => Result("{\"status\":\"" + status + "\",\"transactionInfo\":{\"transactionTicket\":42," +
            "\"transactionDetails\":{\"userId\":5,\"cost\":4.99,\"bundleDetails\":{\"100\":{\"quantity\":5000,\"rewarded\":true}}}}}");

        /// <summary>Answers the path with these replies in turn; the last one stays.</summary>
        public void Answer(string path, params string[] replies)
        {
            // Replaces any earlier queue for the path; at least one reply is needed, since Handle
            // peeks the last one.
            lock (_answers) _answers[path] = new Queue<string>(replies);
        }

        /// <summary>
        /// Compares only the part before any '?', so requests carrying query strings still match.
        /// </summary>
        public List<ReceivedRequest> To(string path) => _server.Requests.Where(r => r.Path.Split('?')[0] == path).ToList();

        /// <summary>
        /// Each pair needs an '='; only the value is unescaped, so "?a=1&amp;b=x%20y" gives a=1 and
        /// b="x y".
        /// </summary>
        public static Dictionary<string, string> Form(string text) => text.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Split('=')).ToDictionary(p => p[0], p => Uri.UnescapeDataString(p[1]));

        /// <summary>Waits for work that the flow leaves running behind it.</summary>
        public static async Task Eventually(Func<bool> condition)
        {
            // Up to 100 checks 20 ms apart, about two seconds, then a final check, so a success
            // that comes late still passes.
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(20);
            Assert.True(condition());
        }

        private string Handle(ReceivedRequest request)
        {
            lock (_answers)
            {
                // Paths with no answer get 404.
                if (!_answers.TryGetValue(request.Path.Split('?')[0], out var replies))
                    return TestServer.Reply(404, "{}");
                // Dequeues while more than one reply remains, then keeps returning the last:
                // replies A, B give A, B, B, and so on.
                return replies.Count > 1 ? replies.Dequeue() : replies.Peek();
            }
        }

        public void Dispose() => _server.Dispose();
    }
}
