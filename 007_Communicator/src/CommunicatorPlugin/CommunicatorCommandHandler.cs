/*
 * Handles the POST route. It reads the request body as a binary SharpSerializer payload, passes
 * the resulting command object to the shared CommandProcessor, and writes the serialized result
 * back with status 200. One serializer, with a type-name converter limiting which types may
 * appear, is used for both reading and writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Communicator.Core;
using HttpServer.HttpCommands;
using HttpServer.Response;
using Polenter.Serialization;
using Polenter.Serialization.Advanced.Serializing;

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
            // Built per request, so no serializer state is shared between requests.
            var formatter = new SharpSerializer(new SharpSerializerBinarySettings { AdvancedSettings = { TypeNameConverter = new CommunicatorTypeNameConverter() } });
            var received = formatter.Deserialize(receivedStream);

            var result = await _processor.Process(received);

            // The whole response is buffered in memory before it is sent.
            var responseStream = new MemoryStream();
            formatter.Serialize(result, responseStream);
            context.SendByteArray(responseStream.ToArray(), 200);
        }

        /// <summary>
        /// A payload names the types of its objects: only the communicator's own (its commands, selectors, predicates and
        /// what they hold), plain values and arrays, lists and dictionaries of them are read; any other type is refused.
        /// </summary>
        private sealed class CommunicatorTypeNameConverter : ITypeNameConverter
        {
            public Type ConvertToType(string typeName)
            {
                // Passing true makes an unresolvable name throw instead of returning null, so the
                // check below always gets a type.
                var type = Type.GetType(typeName, true);
                if (!IsCommunicatorType(type))
                    throw new InvalidOperationException($"{typeName} is not a communicator type");

                return type;
            }

            private static bool IsCommunicatorType(Type type)
            {
                // Arrays are judged by their element type, recursively, so int[][] passes while an
                // array of an outside type does not.
                if (type.IsArray)
                    return IsCommunicatorType(type.GetElementType());

                // Only List and Dictionary generics pass, and only if every type argument does;
                // for example, Dictionary<string, List<Guid>> is accepted.
                if (type.IsGenericType)
                    return (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                        && type.GetGenericArguments().All(IsCommunicatorType);

                // Any type from the assembly that defines NodeSelector, plus primitives, string,
                // object and Guid.
                return type.Assembly == typeof(NodeSelector).Assembly || type.IsPrimitive || type == typeof(string) || type == typeof(object) || type == typeof(Guid);
            }
        }
    }
}
