using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    /// <summary>
    /// 107's anticipations (its stop actions take the environment's anticipators by engine): the
    /// framework's, one for each engine of a multi-engine slot.
    /// </summary>
    internal class CheeseBurgerAnticipatorActivatorComponent : AnticipatorsActivatorComponent
    {
    }
}
