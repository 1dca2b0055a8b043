/*
 * Gathers the machine's jackpot items from their item data providers: InitializeItems starts every
 * provider in list order and then keeps their items, which the name and id lookups search, while
 * Update lets each provider refresh its own item. The lookups need InitializeItems first, as Items
 * is null until then.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    /// <summary>The jackpots of a machine, each kept up to date by its own item data provider.</summary>
    public class JackpotDataProvider : IJackpotDataProvider
    {
        private readonly IList<IJackpotItemDataProvider> _itemProviders;

        public JackpotDataProvider(IList<IJackpotItemDataProvider> itemProviders)
        {
            _itemProviders = itemProviders;
        }

        public IReadOnlyList<IJackpotItem> Items { get; private set; }

        public void InitializeItems()
        {
            foreach (var provider in _itemProviders)
            {
                provider.Initialize();
            }
            Items = _itemProviders.Select(p => p.JackpotItem).ToList();
        }

        public IJackpotItem GetJackpotItemByName(NamedJackpot jackpotName)
        {
            // Returns the first item of that name, or null when none matches.
            return Items.FirstOrDefault(i => i.Name == jackpotName);
        }

        public IJackpotItem GetJackpotItemById(long jackpotId)
        {
            return Items.FirstOrDefault(i => i.Id == jackpotId);
        }

        public void Update()
        {
            foreach (var provider in _itemProviders)
            {
                provider.Update();
            }
        }
    }
}
