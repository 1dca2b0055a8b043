using ZALVETIA.Machines.Core.Lines;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>The slot's win lines' model, as the machines' win line actions draw from it.</summary>
    public interface ILineModelProvider
    {
        ILineModel LineModel { get; }
    }
}
