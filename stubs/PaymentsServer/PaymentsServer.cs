// Stand-in for the payments gateway that 063's services and 062's purchase flows call. Its pages
// are the ones given to AddPage (none at first: an unknown page is refused as an invalid
// configuration, 400). A transaction is created for a page option's attribute and stays
// IN_PROCESS until a store update brings the store's signed purchase data: then it is OK, with the
// option's bundles as its details; an update without purchase data fails the receipt validation,
// an update of a transaction already OK answers ALREADY_PROVIDED, and a recovery update (no
// ticket) finds the open transaction of the purchased product. The server takes the store's word
// for payment: whether anything is paid is the store's (and its stand-in's) answer. Cancel and
// acknowledge end a transaction. Transactions live in memory for the server's life.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    /// <summary>
    /// Requests routed in Map reach handlers that share two maps: the pages that AddPage fills, and
    /// the transactions keyed by tickets that an Interlocked counter issues from 1. A cancel whose
    /// ticket does not parse therefore looks up 0, finds nothing and gets a 404. Create, Status and
    /// Update wrap their answer in a resultCode 0 envelope through Result, whereas page lookups and
    /// End signal errors by HTTP status. Update and End change a transaction's status only under a
    /// lock on that transaction. Page lookups try pageIds or pageId first, then pageTypeId, then
    /// pageAttributeId, and answer with the first match.
    /// </summary>
    public sealed class PaymentsServer : StandInServer
    {
        private readonly ConcurrentDictionary<int, JObject> _pages = new ConcurrentDictionary<int, JObject>();
        private readonly ConcurrentDictionary<long, Transaction> _transactions = new ConcurrentDictionary<long, Transaction>();
        private long _tickets;

        private PaymentsServer()
        {
        }

        public static async Task<PaymentsServer> StartAsync(int port)
        {
            var server = new PaymentsServer();
            await server.ListenAsync(port);
            return server;
        }

        /// <summary>A page whose options sell these products; option n's page attribute is pageId * 100 + n.</summary>
        public void AddPage(int pageId, int pageTypeId, params (string Product, double Cost, int SkuId, long Quantity)[] options)
        {
            _pages[pageId] = new JObject
            {
                ["pageId"] = pageId,
                ["pageTypeId"] = pageTypeId,
                ["options"] = new JArray(options.Select((o, i) => new JObject
                {
                    ["optionId"] = i + 1,
                    ["cost"] = o.Cost,
                    ["currencyId"] = 1,
                    ["mobileProductName"] = o.Product,
                    ["pageAttributeId"] = pageId * 100L + i + 1,
                    ["paymentTypeId"] = 1,
                    ["bundle"] = new JArray(new JObject { ["skuId"] = o.SkuId, ["default"] = true, ["skuData"] = new JObject { ["quantity"] = o.Quantity } })
                }))
            };
        }

        protected override void Map(WebApplication app)
        {
            app.MapGet("/payment-page-service/public/page", Page);
            const string Transactions = "/transaction-service/public/transaction";
            app.MapPost(Transactions + "/create", Create);
            app.MapGet(Transactions + "/{ticket:long}/status", (HttpContext c, long ticket) => Status(c, Find(ticket)));
            app.MapPost(Transactions + "/{ticket:long}/client/acknowledge", (HttpContext c, long ticket) => End(c, Find(ticket), "ACKNOWLEDGED_BY_USER"));
            app.MapPost(Transactions + "/status/cancel", async c => await End(c, Find(long.TryParse((await c.Request.ReadFormAsync())["transactionTicket"], out var t) ? t : 0), "CANCELLED"));
            app.MapPost("/epayments-api/public/pras-token", c => WriteJson(c.Response, new JObject { ["result"] = new JObject { ["authToken"] = NewToken("pras") } }));
            foreach (var store in new[] { "/android-api/transaction", "/epayments-api/public/transaction", "/ips-api/public/v2/transaction" })
            {
                app.MapPost(store + "/update", Update);
            }
        }

        private Task Page(HttpContext context)
        {
            var query = context.Request.Query;
            IEnumerable<JObject> pages = _pages.Values;
            if (query.ContainsKey("pageIds") || query.ContainsKey("pageId"))
            {
                var ids = query["pageIds"].Concat(query["pageId"]).Select(int.Parse).ToList();
                pages = ids.Select(id => _pages.TryGetValue(id, out var page) ? page : null).Where(p => p != null);
            }
            else if (query.ContainsKey("pageTypeId"))
            {
                pages = pages.Where(p => (string)p["pageTypeId"] == query["pageTypeId"]);
            }
            else
            {
                pages = new[] { Option(long.TryParse(query["pageAttributeId"], out var attribute) ? attribute : 0).Page }.Where(p => p != null);
            }

            var found = pages.FirstOrDefault();
            return found == null ? WriteJson(context.Response, new JObject { ["error"] = "no such page" }, 400) : WriteJson(context.Response, found);
        }

        private async Task Create(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            var (page, option) = Option(long.TryParse(form["pageAttributeId"], out var attribute) ? attribute : 0);
            if (option == null)
            {
                await Result(context, new JObject { ["status"] = "TRANSACTION_REJECTED" });
                return;
            }

            var ticket = Interlocked.Increment(ref _tickets);
            _transactions[ticket] = new Transaction { Ticket = ticket, Page = page, Option = option, Status = "IN_PROCESS" };
            await Result(context, new JObject { ["status"] = "OK", ["transactionTicket"] = ticket });
        }

        private async Task Update(HttpContext context)
        {
            var form = await context.Request.ReadFormAsync();
            string signedData = form["signedData"];
            var transaction = long.TryParse(form["transactionTicket"], out var ticket) ? Find(ticket) : Recovered(signedData);
            if (transaction == null)
            {
                await Result(context, new JObject { ["status"] = "TRANSACTION_NOT_FOUND" });
                return;
            }

            lock (transaction)
            {
                if (transaction.Status == "OK" || transaction.Status == "ACKNOWLEDGED_BY_USER")
                {
                    transaction.Reply = "ALREADY_PROVIDED";
                }
                else
                {
                    transaction.Status = transaction.Reply = string.IsNullOrEmpty(signedData) || string.IsNullOrEmpty(form["signature"]) ? "RECEIPT_VALIDATION_FAILED" : "OK";
                }
            }

            await Status(context, transaction, transaction.Reply);
        }

        private Transaction Recovered(string signedData)
        {
            string product;
            try
            {
                product = (string)JObject.Parse(signedData ?? "{}")["productId"];
            }
            catch (JsonException)
            {
                return null;
            }

            return _transactions.Values.OrderBy(t => t.Ticket)
                .FirstOrDefault(t => t.Status == "IN_PROCESS" && (string)t.Option["mobileProductName"] == product);
        }

        private Task Status(HttpContext context, Transaction transaction, string status = null)
        {
            if (transaction == null)
            {
                return Result(context, new JObject { ["status"] = "TRANSACTION_NOT_FOUND" });
            }

            var bundles = new JObject();
            foreach (var bundle in transaction.Option["bundle"])
            {
                bundles[(string)bundle["skuId"]] = new JObject { ["quantity"] = bundle["skuData"]["quantity"], ["rewarded"] = transaction.Status == "OK" };
            }

            return Result(context, new JObject
            {
                ["status"] = status ?? transaction.Status,
                ["transactionInfo"] = new JObject
                {
                    ["transactionTicket"] = transaction.Ticket,
                    ["transactionDetails"] = new JObject
                    {
                        ["paymentPageId"] = transaction.Page["pageId"],
                        ["paymentOptionId"] = transaction.Option["optionId"],
                        ["paymentPageTypeId"] = transaction.Page["pageTypeId"],
                        ["paymentPageAttributeId"] = transaction.Option["pageAttributeId"],
                        ["cost"] = transaction.Option["cost"],
                        ["bundleDetails"] = bundles
                    }
                }
            });
        }

        private Task End(HttpContext context, Transaction transaction, string status)
        {
            if (transaction == null)
            {
                return WriteJson(context.Response, new JObject { ["error"] = "no such transaction" }, 404);
            }

            lock (transaction)
            {
                transaction.Status = status;
            }

            return WriteJson(context.Response, new JObject());
        }

        private Transaction Find(long ticket) => _transactions.TryGetValue(ticket, out var transaction) ? transaction : null;

        private (JObject Page, JObject Option) Option(long pageAttributeId)
        {
            foreach (var page in _pages.Values)
            {
                var option = page["options"].OfType<JObject>().FirstOrDefault(o => (long)o["pageAttributeId"] == pageAttributeId);
                if (option != null)
                {
                    return (page, option);
                }
            }

            return (null, null);
        }

        private static Task Result(HttpContext context, JObject result) => WriteJson(context.Response, new JObject { ["resultCode"] = 0, ["result"] = result });

        private sealed class Transaction
        {
            public long Ticket;
            public JObject Page;
            public JObject Option;
            public string Status;
            public string Reply;
        }
    }
}
