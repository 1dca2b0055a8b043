/*
 * Wraps a product provider so that its Initialize, GetProduct and GetAvailableProducts calls run
 * one at a time. Each call waits on a single-slot semaphore and releases it when the inner task
 * completes, whether it succeeds or throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace InAppPurchases
{
    public class ConcurrentProductProviderDecorator : IProductProvider
    {
        private readonly IProductProvider _productProvider;
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1);

        public ConcurrentProductProviderDecorator(IProductProvider productProvider)
        {
            _productProvider = productProvider;
        }

        /// <summary>
        /// Read straight from the wrapped provider without taking the semaphore.
        /// </summary>
        public IProductResults<Product> CachedProductResults => _productProvider.CachedProductResults;

        public Task<bool> Initialize()
        {
            return Execute(_productProvider.Initialize);
        }

        public Task<Product> GetProduct(string productName)
        {
            return Execute(() => _productProvider.GetProduct(productName));
        }

        public Task<IProductResults<Product>> GetAvailableProducts(string[] productNames, bool forceRefresh)
        {
            return Execute(() => _productProvider.GetAvailableProducts(productNames, forceRefresh));
        }

        private async Task<T> Execute<T>(Func<Task<T>> action)
        {
            await _semaphore.WaitAsync();
            try
            {
                // Awaiting inside the try keeps the slot held until the inner task finishes, not
                // just until it starts.
                return await action();
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public void Dispose()
        {
            // Only the semaphore is disposed here; the wrapped provider is not.
            _semaphore?.Dispose();
        }
    }
}
