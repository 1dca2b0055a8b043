/*
 * Pairs a board position with its parsed tile type.
 */
using System;
using Slots.Common.API.Model.DragonRun.DTO;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunTileInfo
    {
        public int Position { get; set; }

        public DragonRunTileType TileType { get; set; }

        public DragonRunTileInfo(DragonRunBoardTileItemResponse response)
        {
            Position = response.Position;

            DragonRunTileType tileType;
            // An unparsable tile name leaves TileType at the enum's default value instead of
            // failing.
            if (Enum.TryParse(response.Tile, out tileType))
            {
                TileType = tileType;
            }
        }
    }
}
