/*
 * Contract for a builder identified by a type string that asynchronously builds a layout from a
 * parameter dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SmartContent.Common.Layouts;

namespace SmartContent.Common.Providers
{
    public interface ISmartContentLayoutProvider
    {
        string Type { get; }
        Task<ISmartContentLayout> BuildAsync(Dictionary<string, object> parameters, CancellationToken token);
    }
}
