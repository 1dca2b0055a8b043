using ZALVETIA.Machines.Shared.Maas.Api.Dto.MysteryIconReplacement;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.Progression;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Api
{
    /// <summary>
    /// Slot376's spin answer: 424's with the progress of the bet played and the icons replaced by its sticky wilds
    /// (field names invented: no file gives them).
    /// </summary>
    public class Slot376MaasSpinResponse : Slot424MaasSpinResponse
    {
        public ProgressStateDto Progressions { get; set; }

        public SlotMysteryIconReplacementDto MysteryIconReplacement { get; set; }
    }
}
