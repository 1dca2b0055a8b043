/*
 * Keeps the game's start progress by key; TryGet looks one up and gives false on a null key or a
 * null dictionary.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Model.Progress
{
    /// <summary>The progress at the game's start, by its key.</summary>
    public class MaasProgressStateModel
    {
        public IDictionary<string, MaasProgressItemStateModel> Items { get; set; } = new Dictionary<string, MaasProgressItemStateModel>();

        public bool TryGet(string key, out MaasProgressItemStateModel state)
        {
            state = null;
            // Both null checks come before TryGetValue is reached, so in those cases state stays
            // null.
            return key != null && Items != null && Items.TryGetValue(key, out state);
        }
    }
}
