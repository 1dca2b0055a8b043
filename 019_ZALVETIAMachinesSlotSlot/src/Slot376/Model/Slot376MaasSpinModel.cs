using ZALVETIA.Machines.Shared.Maas.Model.MysteryIconReplacement;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Model
{
    /// <summary>
    /// Slot376's spin as its route provider reads the server's answer: 424's spin model (its builder module is 424's)
    /// with the icons the answer replaces where a bet's completed progress sticks its wilds.
    /// </summary>
    public class Slot376MaasSpinModel : Slot424MaasSpinModel
    {
        public SlotMysteryIconReplacementsModel MysteryIconReplacements { get; set; }
    }
}
