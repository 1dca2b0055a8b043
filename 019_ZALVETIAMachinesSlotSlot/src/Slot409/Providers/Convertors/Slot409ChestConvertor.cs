/*
 * Converts chest DTOs into models by parsing the chest types and grid ids case-insensitively. Each
 * collected chest's position is turned into an IconIndex that carries the icon id found at that
 * cell of the given view reels. Both collected lists go through the same helper.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Chest;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors
{
    /// <summary>
    /// Reads an answer's chests: the rewards by kind, and each collected chest at its cell of the
    /// view reels (position "line,reel").
    /// </summary>
    public class Slot409ChestConvertor
    {
        /// <summary>
        /// The source itself must not be null, while null Rewards or collected lists become empty
        /// lists.
        /// </summary>
        public Slot409ChestRewardsModel Convert(Slot409ChestRewardsDto source, List<List<int>> viewReels)
        {
            return new Slot409ChestRewardsModel
            {
                ChestsReward = (source.Rewards ?? new List<Slot409ChestRewardDto>())
                    .Select(r => new Slot409ChestRewardModel { ChestType = ParseType(r.ChestType), Reward = r.Reward, GridType = r.GridId.ParseValuedEnum<Slot409GridType>(ignoreCase: true) })
                    .ToList(),
                CollectedChests = ConvertChests(source.CollectedChests, viewReels),
                CollectedChestsOnSpin = ConvertChests(source.CollectedChestsOnSpin, viewReels)
            };
        }

        private static List<Slot409CollectedChestModel> ConvertChests(List<Slot409CollectedChestDto> chests, List<List<int>> viewReels)
        {
            return (chests ?? new List<Slot409CollectedChestDto>()).Select(c =>
            {
                // X picks the outer list of viewReels and Y the inner one: a point (1,2) takes
                // viewReels[1][2] as the icon id, and a position outside the reels makes the list
                // indexer throw.
                var point = c.Position.ConvertToPoint();
                return new Slot409CollectedChestModel
                {
                    Type = ParseType(c.ChestType),
                    Position = new IconIndex(point.X, point.Y, viewReels[point.X][point.Y]),
                    Reward = c.Reward
                };
            }).ToList();
        }

        private static Slot409ChestType ParseType(string chestType) => chestType.ParseValuedEnum<Slot409ChestType>(ignoreCase: true);
    }
}
