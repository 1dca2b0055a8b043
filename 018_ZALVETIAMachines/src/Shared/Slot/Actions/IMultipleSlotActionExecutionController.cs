using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.Conditions;

namespace ZALVETIA.Machines.Shared.Slot.Actions
{
    /// <summary>Plays one of several animations of a kind (a grid's spin start or stop, by the grid), where its condition holds.</summary>
    public interface IMultipleSlotActionExecutionController
    {
        Task ExecuteByConditionAsync(string actionType, ICondition condition, CancellationToken token);
    }
}
