using ZALVETIA.Machines.Core.BaseGame;

namespace ZALVETIA.Machines.Shared.Slot.IconsSetter
{
    /// <summary>Empties a cell of the re-spins' grid (where a sticky icon now stands over it).</summary>
    public interface ISlotReSpinsIconSetter
    {
        void SetEmptyIconByPosition(IconIndex iconIndex);
    }
}
