/*
 * Turns an answer's mystery icon replacements, keyed by a position string, into a list of models.
 * Each model holds the position as a point and the ids of the icon before and after.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Maas.Api.Dto.MysteryIconReplacement;
using ZALVETIA.Machines.Shared.Maas.Model.MysteryIconReplacement;
using ZALVETIA.Machines.Shared.Slot.Helpers;

namespace ZALVETIA.Machines.Shared.Maas.Providers
{
    /// <summary>
    /// Reads an answer's icon replacements into their model.
    /// </summary>
    public interface ISlotMysteryIconProvider
    {
        SlotMysteryIconReplacementsModel Convert(SlotMysteryIconReplacementDto iconReplacementDto);
    }

    public class SlotMysteryIconProvider : ISlotMysteryIconProvider
    {
        public SlotMysteryIconReplacementsModel Convert(SlotMysteryIconReplacementDto iconReplacementDto)
        {
            // A null DTO or null dictionary gives an empty list. Each key is parsed by
            // ConvertToPoint, and each value is read directly, so it must not be null. The list
            // follows the dictionary's enumeration order.
            return new SlotMysteryIconReplacementsModel
            {
                IconReplacements = (iconReplacementDto?.Replacements ?? new Dictionary<string, SlotIconReplacementDto>())
                    .Select(r => new SlotIconReplacementModel
                    {
                        Position = r.Key.ConvertToPoint(),
                        FromIconId = r.Value.FromIcon,
                        ToIconId = r.Value.ToIcon
                    }).ToList()
            };
        }
    }
}
