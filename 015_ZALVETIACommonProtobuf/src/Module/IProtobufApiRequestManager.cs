/*
 * Contract for sending one RPC request and returning the response body decoded as a protobuf
 * message of type T.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.Protobuf.Module
{
    public interface IProtobufApiRequestManager
    {
        Task<T> ExecuteRequest<T>(
            ProtobufRpcAddress rpcAddress,
            object request,
            Func<object, string> createQuery,
            string mediaType,
            CancellationToken cancellationToken)
            where T : class;
    }
}
