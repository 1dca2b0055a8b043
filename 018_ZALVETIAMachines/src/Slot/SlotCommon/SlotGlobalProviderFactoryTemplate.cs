using Slots.Common.PrefabSets;
using Slots.Common.Resource;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>What a slot that uses the global provider factory hands it: its prefab sets by the game's core type.</summary>
    public class SlotGlobalProviderFactoryTemplate
    {
        public SwitchResolveRepository<IPrefabSetRepository, WD.ECoreType> PrefabSetRepository { get; set; }
    }
}
