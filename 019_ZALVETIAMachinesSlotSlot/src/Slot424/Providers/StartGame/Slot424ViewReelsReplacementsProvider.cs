/*
 * Builds the Slot355 view reels replacements model from a replacements DTO. Each entry's key is
 * read as an underscore-separated position, and its value's toIcon gives the new icon.
 */
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot355.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.StartGame
{
    public class Slot424ViewReelsReplacementsProvider : IProvider<Slot355ReplacementsDto, Slot355ViewReelsReplacementsModel>
    {
        public Slot355ViewReelsReplacementsModel ConvertObject(Slot355ReplacementsDto obj)
        {
            var result = new Slot355ViewReelsReplacementsModel(new List<IconIndex>());
            Map(obj, result);

            return result;
        }

        public void Map(Slot355ReplacementsDto source, Slot355ViewReelsReplacementsModel target)
        {
            foreach (var replacement in source.Replacements)
            {
                // The first part of the key is ignored, so a key like X_2_3 gives row 2 and column
                // 3. A key with fewer than three parts, or with non-numeric parts, throws.
                var positionParts = replacement.Key.Split('_');

                var row = int.Parse(positionParts[1]);
                var column = int.Parse(positionParts[2]);

                target.Replacements.Add(new IconIndex(row, column, replacement.Value.toIcon, addMaasOffset: true));
            }
        }
    }
}
