using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>A bonus game that a progress panel or a scatter starts, played for a spin to its result.</summary>
    public interface ISlotBonus
    {
        /// <summary>The mini game ids of the server's answers that start this bonus.</summary>
        List<int> BonusIds { get; }

        void Initialize(MachineEnvironment machineEnvironment);

        Task<SlotBonusResult> Run(SpinResult spinResult);

        /// <summary>Lets go of what the bonus holds of the machine (its panel's component unsubscribing).</summary>
        void Unload();
    }
}
