using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Slot.Components.Jackpot
{
    /// <summary>A slot's jackpot panel: its items, each showing one jackpot's amount; disposing it stops their updates.</summary>
    public interface IJackpotPanel<out T> : IDisposable where T : IJackpotItemListener
    {
        IReadOnlyList<T> Items { get; }
    }

    /// <summary>The panel of items that a builder made and subscribed.</summary>
    public class JackpotPanel<T> : IJackpotPanel<T> where T : IJackpotItemListener
    {
        public JackpotPanel(IReadOnlyList<T> items)
        {
            Items = items;
        }

        public IReadOnlyList<T> Items { get; }

        public void Dispose()
        {
            foreach (var item in Items)
            {
                item.Unsubscribe();
            }
        }
    }
}
