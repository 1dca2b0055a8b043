/*
 * Contract for a disposable, identified container that reports emptiness and accepts content items
 * singly or in batches, with cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SmartContent.Common.Items;

namespace SmartContent.Common.Holders
{
    public interface ISmartContentHolder: IDisposable
    {
        String Id { get; }
        bool IsEmpty { get; }
        Task InsertItemAsync(ISmartContentItem item, CancellationToken token);
        Task InsertItemsAsync(IEnumerable<ISmartContentItem> items, CancellationToken token);
    }
}
