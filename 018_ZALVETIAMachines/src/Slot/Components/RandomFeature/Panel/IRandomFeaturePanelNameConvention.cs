namespace ZALVETIA.Machines.Slot.Components.RandomFeature.Panel
{
    /// <summary>The ids of the random feature panel's objects in the scene; the patterns take a cell's or an item's index.</summary>
    public interface IRandomFeaturePanelNameConvention
    {
        string CellNamePattern { get; }
        string ItemNamePattern { get; }
        string FeaturePanelName { get; }
        string MovingSoundName { get; }
        string TriggeringSoundName { get; }
        string ItemTriggerParticlesName { get; }
        /// <summary>Where incoming items enter the panel.</summary>
        string StartPointName { get; }
        /// <summary>Where leaving items go.</summary>
        string EndPointName { get; }
    }
}
