namespace Slots.Common.PrefabSets
{
    /// <summary>Where a slot's prefab sets come from (Slot414's slot parameters pick one by the game's core type).</summary>
    public interface IPrefabSetRepository
    {
    }

    /// <summary>The prefab sets of the network core.</summary>
    public class NetworkPrefabSetRepository : IPrefabSetRepository
    {
    }

    /// <summary>The prefab sets of machine 379's core (Slot414's slot parameters name it for its own core type).</summary>
    public class Slot379SetRepository : IPrefabSetRepository
    {
    }
}
