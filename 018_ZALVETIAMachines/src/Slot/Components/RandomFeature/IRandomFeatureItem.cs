using System.Threading.Tasks;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>A feature that a random feature panel can land on and start.</summary>
    public interface IRandomFeatureItem
    {
        RandomFeatureType FeatureType { get; }

        /// <summary>Starts the feature once the panel has landed on it; done when the feature's own part is done.</summary>
        Task TriggerAsync();
    }
}
