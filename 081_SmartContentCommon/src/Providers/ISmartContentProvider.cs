/*
 * Contract for an identified source that asynchronously returns content items for a parameter
 * dictionary, with cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SmartContent.Common.Items;

namespace SmartContent.Common.Providers
{
    public interface ISmartContentProvider
    {
        string Id { get; }
        
        Task<List<ISmartContentItem>> GetContentAsync(Dictionary<string, Object> parameters,
            CancellationToken token);
    }
}
