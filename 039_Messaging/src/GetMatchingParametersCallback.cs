using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Messaging {
    /// <summary>
    /// Callback to specify matching parameters in the header when registering subscriber
    /// Called before every connect to prepare published fresh matching parameters
    /// </summary>
    /// <param name="cancellationToken">Token for operation cancellation</param>
    public delegate Task<Dictionary<string, string>> GetMatchingParametersCallback(CancellationToken cancellationToken);
}
