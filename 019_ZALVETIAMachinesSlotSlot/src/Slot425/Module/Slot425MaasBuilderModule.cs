using ZALVETIA.Machines.Slot.Slot.Slot376.Module;

namespace ZALVETIA.Machines.Slot.Slot.Slot425
{
    /// <summary>Slot425's game module: 376's, its social jackpot under its own key.</summary>
    public class Slot425MaasBuilderModule : Slot376MaasBuilderModule
    {
        protected override string SetJackpotDependencyId()
        {
            return "Slot425MegaJackpot";
        }
    }
}
