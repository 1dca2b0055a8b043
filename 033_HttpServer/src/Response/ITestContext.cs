/*
 * Request and response view handed to command handlers: they read the command, query and body,
 * then reply through a Send method; in TestContext every Send method ends by flushing.
 */
using System.Collections.Generic;
using System.IO;
using HttpListener.Contract.HttpCommands;

namespace HttpServer.Response
{
    public interface ITestContext
    {
        HttpCommand HttpCommand { get;  }
        IReadOnlyDictionary<string, string> Query { get; }
        void SendAsJson(object payload, int restCode);
        void SendByteArray(byte[] bytes, int restCode);
        void SendAsString(string body, int restCode);
        string GetPayloadAsString();
        Stream GetPayloadAsStream();
    }
}
