/*
 * Boost feature data: Slot409 multiplier DTOs, sent with spin, free-spin, respin and start-game
 * responses.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin.BoostFeature
{
    public class Slot424BoostFeatureDto
    {
        public IList<Slot409MultiplierDto> Multipliers { get; set; }
    }
}
