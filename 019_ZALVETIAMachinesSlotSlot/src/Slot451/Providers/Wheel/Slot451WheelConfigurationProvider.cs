/*
 * Turns the wheel's jackpot item DTOs into a wheel jackpot model, copying each item's ids and
 * parsing its jackpot name into a NamedJackpot value; ConvertObject builds the model and Map fills
 * it.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model.Wheel;
using Evtero.Ext;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Providers.Wheel
{
    public class Slot451WheelConfigurationProvider :
        IProvider<IList<Slot451WheelJackpotItemDto>, Slot451WheelJackpotModel>
    {
        public Slot451WheelJackpotModel ConvertObject(IList<Slot451WheelJackpotItemDto> obj)
        {
            var model = new Slot451WheelJackpotModel
            {
                JackpotItemModels = new List<Slot451WheelJackpotItemModel>()
            };

            Map(obj, model);
            return model;
        }

        public void Map(IList<Slot451WheelJackpotItemDto> source, Slot451WheelJackpotModel target)
        {
            // Replaces the target's list instead of adding to it and keeps item order; the jackpot
            // id is lower-cased before parsing, so the DTO's casing does not matter, while a null
            // source or a null jackpot id throws.
            target.JackpotItemModels = source
                .Select(i => new Slot451WheelJackpotItemModel
                {
                    Id = i.Id,
                    JackpotId = i.JackpotId.ToLowerInvariant().ParseValuedEnum<NamedJackpot>(),
                    IconId = i.IconId,
                    MultiplierId = i.MultiplierId
                })
                .ToList();
        }
    }
}
