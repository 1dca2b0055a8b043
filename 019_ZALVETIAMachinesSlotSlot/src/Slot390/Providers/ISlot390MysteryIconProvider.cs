/*
 * Converts a mystery icon replacement DTO from the free spin API into its model.
 */
using ZALVETIA.Machines.Slot.Slot.Slot390.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot390.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot390.Providers
{
    public interface ISlot390MysteryIconProvider
    {
        Slot390MysteryIconReplacementsModel Convert(Slot390MysteryIconReplacementDto iconReplacementDto);
    }
}
