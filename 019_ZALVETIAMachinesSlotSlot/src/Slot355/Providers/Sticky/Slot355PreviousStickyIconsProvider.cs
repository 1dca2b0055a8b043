using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Providers.Sticky
{
    /// <summary>
    /// Reads the sticky icons a start or re-spin answer restores (the replacements' keys) into their
    /// positions on the field.
    /// </summary>
    public class Slot355PreviousStickyIconsProvider : IProvider<Slot355ReplacementsDto, Slot355StickyIconsModel>
    {
        public Slot355StickyIconsModel ConvertObject(Slot355ReplacementsDto obj)
        {
            var model = new Slot355StickyIconsModel();
            Map(obj, model);
            return model;
        }

        public void Map(Slot355ReplacementsDto source, Slot355StickyIconsModel target)
        {
            target.Positions = source.Replacements?.Keys.Select(ToPoint).ToList() ?? target.Positions;
        }

        /// <summary>A replacement's key ("x_reel_row", as the replacements' providers read it) as a point.</summary>
        private static Point ToPoint(string key)
        {
            var parts = key.Split('_');
            return new Point(int.Parse(parts[1]), int.Parse(parts[2]));
        }
    }
}
