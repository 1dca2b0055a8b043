using ZALVETIA.Machines.Slot.RespinsSlot;

namespace ZALVETIA.Machines.Slot.Slot.Slot137.Respins
{
    /// <summary>The names of a 137-style re-spins' counter panel (280's panels take one): the shared panel's names and the state its count changes in.</summary>
    public interface ISlot137RespinCounterNameConvention : IRespinCounterNameConvention
    {
        string PanelUpdateState { get; }
    }
}
