/*
 * Turns a free-spins answer's newly sticky icons into a list of points. ConvertObject makes an
 * empty model and fills it through Map, so both entry points share one conversion.
 */
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky
{
    /// <summary>
    /// Reads the icons an answer makes sticky into their positions on the field.
    /// </summary>
    public class Slot355NewStickyIconsProvider : IProvider<Slot355NewStickyIconsDto, Slot355StickyIconsModel>
    {
        public Slot355StickyIconsModel ConvertObject(Slot355NewStickyIconsDto obj)
        {
            var model = new Slot355StickyIconsModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot355NewStickyIconsDto source, Slot355StickyIconsModel target)
        {
            // If the answer has no positions, the target keeps the list it already has (empty on a
            // new model) rather than becoming null.
            target.Positions = source.Positions?.Select(SlotHelpers.ConvertToPoint).ToList() ?? target.Positions;
        }
    }
}
