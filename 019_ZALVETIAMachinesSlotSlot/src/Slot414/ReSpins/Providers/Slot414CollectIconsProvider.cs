/*
 * Turns a collect-icons payload into a list, per collector, of the scat prizes it gathers, and
 * answers whether a position and side is a collector in the current spin response. Positions
 * arrive as underscore-separated strings. The Convert loop depends on payload order: same-side
 * collectors that come earlier are gathered by the later ones.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot414.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot414.Models;
using Evtero;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Providers
{
    public class Slot414CollectIconsProvider : ISlot414CollectIconsProvider
    {
        private readonly IResponseProvider<Slot367MaasSpinModel> _responseProvider;

        public Slot414CollectIconsProvider(IResponseProvider<Slot367MaasSpinModel> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public List<Slot414CollectIconModel> Convert(Slot414CollectIconsDto collectIconsDto, Slot367ScatValues scatIcons)
        {
            // A null or empty payload yields null rather than an empty list, so callers must
            // handle null.
            if (collectIconsDto == null || collectIconsDto.Icons.IsNullOrEmpty())
            {
                return null;
            }

            var collectIconModels = new List<Slot414CollectIconModel>();
            var collectDtosToRemove = new List<Slot414CollectIconDto>();

            foreach (var collectIconDto in collectIconsDto.Icons)
            {
                var position = ConvertToPosition(collectIconDto.Position);
                var side = collectIconDto.Side.ParseValuedEnum(Slot367ScatPrizeSide.LeftPrize);

                var collectIconModel = new Slot414CollectIconModel(position, side, new List<Slot414CollectedIconModel>());

                // These are the scat values under every collector on this side, and under only the
                // collectors already handled on this side.
                var sideCollectDtos = GetScatIcons(collectIconsDto.Icons, scatIcons, collectIconDto.Side);
                var filteredSideCollectDtos = GetScatIcons(collectDtosToRemove, scatIcons, collectIconDto.Side);

                // Keeps everything except this collector's own cell, removes same-side collectors,
                // then adds back the earlier ones. For example, with left collectors A then B, A
                // gathers neither A nor B, while B gathers A but not itself. The result is sorted
                // by X, then Y.
                var filteredAndOrderedCollectIconsBySide = scatIcons.ScatIconsValues
                    .Where(x => !(x.Position.X == position.X && x.Position.Y == position.Y))
                    .Except(sideCollectDtos)
                    .Union(filteredSideCollectDtos)
                    .OrderBy(x => x.Position.X)
                    .ThenBy(x => x.Position.Y)
                    .ToList();

                foreach (var collectIcon in filteredAndOrderedCollectIconsBySide)
                {

                    // Every gathered scat must hold a prize for this side, otherwise the
                    // dictionary indexer throws KeyNotFoundException.
                    collectIconModel.CollectedIconWithSides.Add(new Slot414CollectedIconModel(collectIcon.Position, collectIcon.PrizesByScatSide[side]));
                }

                collectIconModels.Add(collectIconModel);
                // Marks this collector as handled so that later same-side collectors include it.
                collectDtosToRemove.Add(collectIconDto);
            }
            
            collectDtosToRemove.Clear();

            return collectIconModels;
        }

        public bool IsCollect(Point position, Slot367ScatPrizeSide side)
        {
            // Reads the collect icons of the current spin response; null or empty means there is
            // no collector.
            var collectIconModels = _responseProvider.Current.CollectIcons;

            if (collectIconModels.IsNullOrEmpty())
            {
                return false;
            }

            return collectIconModels.Any(x => x.Side == side && x.Position.X == position.X && x.Position.Y == position.Y);
        }
        
        private Point ConvertToPosition(string position)
        {
            // Uses the second and third underscore-separated parts as X and Y, so "a_2_3" gives
            // (2, 3). Fewer parts or non-numeric text make this throw.
            var parts = position.Split('_');
            var x = int.Parse(parts[1]);
            var y = int.Parse(parts[2]);
            return new Point(x, y);
        }
        
        private List<Slot367ScatValue> GetScatIcons(List<Slot414CollectIconDto> collectIconsDto, Slot367ScatValues scatIcons, string side)
        {
            // Keeps scat values under any listed collector whose raw side string equals side
            // exactly.
            return scatIcons.ScatIconsValues.Where(x => collectIconsDto.Any(icon =>
            {
                var position = ConvertToPosition(icon.Position);
                return position.X == x.Position.X && position.Y == x.Position.Y && icon.Side == side;
            })).ToList();
        }
    }
}
