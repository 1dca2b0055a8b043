using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HttpServer.HttpCommands;
using HttpServer.Response;
using Polenter.Serialization;

namespace CommunicatorPlugin
{
    public class CommunicatorCommandHandler : IHttpCommandHandler
    {
        private readonly Communicator.Listener.CommandProcessor _processor;

        public CommunicatorCommandHandler(Communicator.Listener.CommandProcessor processor)
        {
            _processor = processor;
        }

        public async Task Handle(ITestContext context)
        {
            _processor.Handlers.First(pair => pair.Key.Name == context.Query["commandName"]);

            var receivedStream = context.GetPayloadAsStream();
            var formatter = new SharpSerializer(binarySerialization: true);
            var received = formatter.Deserialize(receivedStream);

            var result = await _processor.Process(received);

            var responseStream = new MemoryStream();
            formatter.Serialize(result, responseStream);
            context.SendByteArray(responseStream.ToArray(), 200);
        }
    }
}
