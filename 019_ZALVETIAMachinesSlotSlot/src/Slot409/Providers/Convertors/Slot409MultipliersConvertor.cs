/*
 * Turns multiplier DTOs into models, each with its value and an IconIndex that carries the icon id
 * at its cell of the given view reels.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Providers.Convertors
{
    /// <summary>
    /// Reads an answer's multipliers, each at its cell of the view reels (position "line,reel").
    /// </summary>
    public class Slot409MultipliersConvertor
    {
        /// <summary>
        /// Source must not be null. Each point indexes viewReels[X][Y], so the reels passed in must
        /// cover every position; free spins pass extended reels for some modes.
        /// </summary>
        public Slot409MultipliersModel Convert(IList<Slot409MultiplierDto> source, List<List<int>> viewReels)
        {
            return new Slot409MultipliersModel
            {
                MultiplierModels = source.Select(m =>
                {
                    var point = m.Position.ConvertToPoint();
                    return new Slot409MultiplierModel
                    {
                        IconIndex = new IconIndex(point.X, point.Y, viewReels[point.X][point.Y]),
                        Value = m.Value
                    };
                }).ToList()
            };
        }
    }
}
