/*
 * Turns a boost-feature DTO into a model of multipliers, each tied to the icon at its reel
 * position. A null DTO yields a model whose list is empty, never null.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Features.Multiplier;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Multiplier;
using Slot424BoostFeatureDto = ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin.BoostFeature.Slot424BoostFeatureDto;
using Slot424BoostFeatureModel = ZALVETIA.Machines.Slot.Slot.Slot424.Model.BoostFeature.Slot424BoostFeatureModel;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Providers.BoostFeature
{
    public class Slot424MultiplierConvertor
    {
        public Slot424BoostFeatureModel Convert(Slot424BoostFeatureDto boostFeatureDto, List<List<int>> viewReels)
        {
            var model = new Slot424BoostFeatureModel
            {
                MultiplierItems = new List<Slot409MultiplierModel>()
            };

            if (boostFeatureDto == null)
            {
                return model;
            } 
            
            foreach (var multiplier in boostFeatureDto.Multipliers)
            {
                var multiplierModel = new Slot409MultiplierModel
                {
                    IconIndex = GetIconIndex(multiplier.Position, viewReels),
                    Value = multiplier.Value
                };

                model.MultiplierItems.Add(multiplierModel);
            }

            return model;
        }
        
        /// <summary>
        /// The position's second and third underscore-separated parts are read as the reel and icon
        /// indexes, so parts 2 and 1 give viewReels[2][1]. The first part is ignored, and fewer
        /// than three parts or non-numeric parts throw. viewReels must be indexed reel first.
        /// </summary>
        private IconIndex GetIconIndex(string position, List<List<int>> viewReels)
        {
            var indexes = position.Split('_');
            var reelIndex = int.Parse(indexes[1]);
            var iconIndex = int.Parse(indexes[2]);

            return new IconIndex(reelIndex, iconIndex, viewReels[reelIndex][iconIndex], true);
        }
    }
}
