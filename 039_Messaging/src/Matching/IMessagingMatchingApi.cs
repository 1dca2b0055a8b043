using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Messaging.Matching {
    /// <summary>Api for cluster node granting subscriber connection</summary>
    public interface IMessagingMatchingApi {
        /// <summary>Query cluster for subscriber connection info</summary>
        /// <param name="matchingUrl">Cluster's matching endpoint</param>
        /// <param name="parameters">Subscriber matching settings</param>
        /// <param name="cancellationToken">Token for operation cancellation</param>
        /// <returns>Matched node response</returns>
        /// <exception cref="OperationCanceledException"></exception>
        /// <exception cref="MessagingMatchingException"></exception>
        Task<MessagingMatchResponse> MatchAsync(string matchingUrl, Dictionary<string, string> parameters, CancellationToken cancellationToken);
    }
}
