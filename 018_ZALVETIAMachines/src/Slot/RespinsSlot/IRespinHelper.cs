namespace ZALVETIA.Machines.Slot.RespinsSlot
{
    /// <summary>Which of a multi-engine slot's engines play its re-spins (137's free spins' animation asks it).</summary>
    public interface IRespinHelper
    {
        bool IsRespinEngine(int engineIndex);
    }
}
