using System.Collections.Generic;

namespace Slots.Common.Resource
{
    /// <summary>A repository chosen among several by a key (Slot414's slot parameters: a prefab set by the core type).</summary>
    public class SwitchResolveRepository<TRepository, TKey>
    {
        private readonly Dictionary<TKey, TRepository> _repositories;

        public SwitchResolveRepository(Dictionary<TKey, TRepository> repositories)
        {
            _repositories = repositories;
        }
    }
}
