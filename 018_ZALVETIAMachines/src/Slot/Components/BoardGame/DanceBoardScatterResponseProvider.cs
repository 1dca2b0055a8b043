/*
 * Converts the server's dance board mini-game message into a DanceBoardScatterResponse:
 * ConvertObject creates an empty response and fills it through Map, which copies the wins, choice,
 * steps and feature to start field by field.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>Turns the server's answer to a dance board's dice throw into the board's scatter response.</summary>
    public class DanceBoardScatterResponseProvider : IProvider<DanceBoardScatterMiniGameMessage, DanceBoardScatterResponse>
    {
        public DanceBoardScatterResponse ConvertObject(DanceBoardScatterMiniGameMessage obj)
        {
            var response = new DanceBoardScatterResponse();
            Map(obj, response);
            return response;
        }

        public void Map(DanceBoardScatterMiniGameMessage source, DanceBoardScatterResponse target)
        {
            target.PossibleWins = source.possibleWins;
            target.Choose = source.choose;
            // A null id list gives an empty list; each id becomes a ScatterInfo with only its Id
            // set.
            target.ScatterInfos = (source.featureIds ?? new List<int>()).Select(id => new ScatterInfo { Id = id }).ToList();
            target.CharacterSteps = source.characterSteps;
            target.FeatureIdToStart = source.featureIdToStart;
        }
    }
}
