/*
 * Keeps content items sorted by Order and mirrors them into scene nodes through the abstract
 * insert and remove hooks, serializing every insert and removal on one semaphore. Each inserted
 * item gets an ownership token whose disposal removes it again, so an item can detach itself
 * without a reference to the holder. Inserts and removals raise OnContentChanged, and nested
 * holders forward their changes upward. Dispose disposes and clears all items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Evtero.Ext;
using Evtero.Scene.V3;
using SmartContent.Common.Items;
using SmartContent.Common.Ownership;

namespace SmartContent.Common.Holders
{
    public abstract class SmartContentHolderBase: ISmartContentHolder
    {
        /// <summary>
        /// Single slot, so one call's add, sort, index lookup and node insertion never interleave
        /// with another's.
        /// </summary>
        private readonly SemaphoreSlim _insertSemaphore = new SemaphoreSlim(1, 1);
        private bool _isDisposed;
        
        protected readonly List<ISmartContentItem> SmartContentItems = new List<ISmartContentItem>();
        public abstract String Id { get; }
        
        #region Abstract

        protected abstract Task InsertContentInternalAsync(int index, AbstractNode node, CancellationToken token);
        protected abstract Task RemoveContentInternalAsync(AbstractNode node, CancellationToken token);

        #endregion
        
        #region Events

        public event Action OnContentChanged;

        #endregion

        #region Properties

        public bool IsEmpty => SmartContentItems.IsNullOrEmpty();
        
        #endregion

        #region Insert
        public async Task InsertItemAsync(ISmartContentItem item, CancellationToken token)
        {
            await InsertItemInternalAsync(item, token);
            ContentChanged();
        }

        private async Task InsertItemInternalAsync(ISmartContentItem item, CancellationToken token)
        {
            using (await _insertSemaphore.LockAsync(token))
            {
                SmartContentItems.Add(item);
                AddOwnership(item, token);
                
                // Sorted ascending by Order: with orders 1 and 5 present, an item with Order 3
                // lands between them and FindIndex returns 1 as the node's position. List.Sort is
                // unstable, so equal orders keep no fixed relative position.
                SmartContentItems.Sort((x, y) => x.Order.CompareTo(y.Order));

                var itemIndex = SmartContentItems
                    .FindIndex(s => s.Equals(item));
                
                await InsertContentInternalAsync(itemIndex, item.Node, token);
                OnSmartContentItemInserted(item);

                // A nested holder's change events are re-raised here, so listeners on an outer
                // holder hear changes anywhere below.
                if (item is SmartContentHolderBase smartContentHolderBase)
                    smartContentHolderBase.OnContentChanged += ContentChanged;
            }
        }
        
        protected virtual void OnSmartContentItemInserted(ISmartContentItem item)  {}

        public async Task InsertItemsAsync(IEnumerable<ISmartContentItem> items, CancellationToken token)
        {
            var tasksList = new List<Task>();
            
            // All inserts start at once, but the semaphore runs them one at a time. Each raises
            // its own change event, and one more follows if there was any item.
            foreach (var item in items)
                tasksList.Add(InsertItemAsync(item, token));
            
            await Task.WhenAll(tasksList);

            if (tasksList.Any())
                ContentChanged();
        }
        #endregion

        #region Remove
               
        private void AddOwnership(ISmartContentItem item, CancellationToken token)
        {
            var ownership = new OwnershipToken(Id);
            // The removal reuses the cancellation token given to the insert.
            ownership.Subscribe += async () => await RemoveItemAsync(item, token);
            
            item.AddOwnershipToken(ownership);
        }
        
        private async Task RemoveItemAsync(ISmartContentItem item, CancellationToken token)
        {
            using (await _insertSemaphore.LockAsync(token))
            {
                SmartContentItems.Remove(item);
                OnSmartContentItemRemoved(item);
                
                await RemoveContentInternalAsync(item.Node, token);
            }

            ContentChanged();
        }

        protected virtual void OnSmartContentItemRemoved(ISmartContentItem item)
        {
        }

        public async Task<List<ISmartContentItem>> RemoveAllItemsAsync(CancellationToken token)
        {
            // Copied first because each removal edits SmartContentItems; items are removed one at
            // a time and the copy is returned.
            var itemsToRemove = SmartContentItems.ToList();

            foreach (var item in itemsToRemove)
            {
                await RemoveItemAsync(item, token);
                
                if (item is SmartContentHolderBase smartContentHolderBase)
                    smartContentHolderBase.OnContentChanged -= ContentChanged;
            }

            return itemsToRemove;
        }
        
        #endregion
        
        private void ContentChanged()
        {
            OnContentChanged?.Invoke();
        }

        #region Dispose

        public bool IsDisposed()
        {
            return _isDisposed;
        }

        public virtual void Dispose()
        {
            if (_isDisposed) 
                return;
            
            // Disposes the semaphore only once a pending wait acquires it, letting an insert or
            // removal that holds it finish; items below are disposed without waiting for that.
            _insertSemaphore?.WaitAsync().ContinueWith(t =>
            {
                _insertSemaphore.Dispose();
            });
           
            
            SmartContentItems.ForEach(item => item.Dispose());
            SmartContentItems.Clear();
            
            _isDisposed = true;
        }

        #endregion
    }
}
