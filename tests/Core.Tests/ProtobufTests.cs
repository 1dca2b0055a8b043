/*
 * Tests the protobuf request manager end to end. It is resolved from an Autofac container and
 * sends one request to a local server, which answers with a serialized ChipsMovementsInfoProto.
 * One test checks the request line, headers and body and the decoded nested reply. The other
 * checks that an error status becomes an exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ApiCommunication.API.Infra;
using ApiCommunication.API.Infra.Communicators;
using Autofac;
using Core.Http;
using Microsoft.AspNetCore.Http;
using ProtoBuf;
using ZALVETIA.Common.Protobuf;
using ZALVETIA.Common.Protobuf.CoinDozer;
using ZALVETIA.Common.Protobuf.Module;

namespace Core.Tests
{
    public class ProtobufTests
    {
        private class HeadersProvider : IHttpResponseHeadersProvider
        {
            public IEnumerable<KeyValuePair<string, IEnumerable<string>>> GetHeaders(HttpResponseMessage message) => message.Headers;
        }

        /// <summary>
        /// Each call builds a new container. ProtobufModule supplies the manager, and the test
        /// registers the HTTP service, client configurator and URI resolver it needs.
        /// </summary>
        private static IProtobufApiRequestManager Manager()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule(new ProtobufModule());
            builder.RegisterInstance(new HttpService(() => new HttpClient(), HttpThrottler.NullThrottler, new HeadersProvider())).As<IHttpService>();
            builder.RegisterType<HttpClientConfigurator>().As<IHttpClientConfigurator>();
            builder.RegisterType<ApiUriResolver>().As<IApiUriResolver>();
            return builder.Build().Resolve<IProtobufApiRequestManager>();
        }

        [Fact]
        public async Task AProtobufRequestGoesOutAndItsReplyIsRead()
        {
            string seen = null;
            await using var server = await TestServer.Start(async c =>
            {
                // Records method, path, Accept header, content type and body in one string for a
                // single comparison.
                seen = c.Request.Method + " " + c.Request.Path + " " + c.Request.Headers.Accept + " " + c.Request.ContentType + " "
                       + await new StreamReader(c.Request.Body).ReadToEndAsync();
                // The reply nests a chip, with a position, inside a positions entry next to a
                // prize list, so decoding has to follow several levels.
                var reply = new ChipsMovementsInfoProto();
                reply.addedPrizes.Add(new ChipsMovementsInfoProto.AddedPrizeProto { id = 5 });
                var chips = new ChipsMovementsInfoProto.ChipsPositionsProto();
                chips.chipsOnBoard.Add(new ChipsMovementsInfoProto.ChipsPositionsProto.ChipProto
                {
                    id = 9,
                    position = new ChipsMovementsInfoProto.ChipsPositionsProto.ChipProto.PositionProto { oxPosition = 1.5 }
                });
                reply.chipsPositions.Add(chips);
                var bytes = new MemoryStream();
                Serializer.Serialize(bytes, reply);
                await c.Response.Body.WriteAsync(bytes.ToArray());
            });
            // The base ends with '/' and the path starts with '/'. The recorded path is expected
            // to contain a single slash.
            var address = new ProtobufRpcAddress(new ServerCommunicator(server.Url + "/"), "/coinDozer/push", RequestPlacement.WebForms);

            // The serializer lambda ignores its argument and returns fixed JSON, which is sent as
            // the body with the given content type.
            var result = await Manager().ExecuteRequest<ChipsMovementsInfoProto>(address, new { force = 3 },
                o => "{\"force\":3}", "application/json", CancellationToken.None);

            // The request is a POST that asks for protobuf in Accept while sending JSON.
            Assert.Equal("POST /coinDozer/push application/x-protobuf application/json {\"force\":3}", seen);
            Assert.Equal(5, Assert.Single(result.addedPrizes).id);
            Assert.Equal(1.5, Assert.Single(Assert.Single(result.chipsPositions).chipsOnBoard).position.oxPosition);
        }

        [Fact]
        public async Task AnErrorStatusFailsTheRequest()
        {
            await using var server = await TestServer.Start(async c => c.Response.StatusCode = 500);
            // The base has no trailing slash and the path no leading one. The error status alone
            // decides the outcome here.
            var address = new ProtobufRpcAddress(new ServerCommunicator(server.Url), "push", RequestPlacement.QueryString);

            await Assert.ThrowsAsync<HttpRequestException>(() => Manager().ExecuteRequest<ChipsMovementsInfoProto>(
                address, new Dictionary<string, string>(), null, null, CancellationToken.None));
        }
    }
}
