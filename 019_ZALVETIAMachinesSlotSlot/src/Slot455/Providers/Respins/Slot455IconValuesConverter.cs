/*
 * Converts the server's icon value list into a dictionary keyed by grid position. Each entry's
 * type is parsed into Slot455ScatterType, and its display text is precomputed with the multiplier
 * format from Slot455ReSpinEndFlowConfig.
 */
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.Helper;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins;
using Evtero;
using System;
using System.Collections.Generic;

#nullable disable
namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Respins;

public class Slot455IconValuesConverter
{
    private readonly Slot455ReSpinEndFlowConfig _reSpinEndFlowConfig;

    public Slot455IconValuesConverter(Slot455ReSpinEndFlowConfig reSpinEndFlowConfig)
    {
        this._reSpinEndFlowConfig = reSpinEndFlowConfig;
    }

    public Dictionary<Point, Slot455IconValueModel> ConvertObject(
        List<Slot455IconValueDto> sourceIconValues)
    {
        Dictionary<Point, Slot455IconValueModel> valueObject = new Dictionary<Point, Slot455IconValueModel>();
        // A null list throws here, so callers must filter it out; when two entries share a
        // position, the later one overwrites the earlier.
        foreach (Slot455IconValueDto sourceIconValue in sourceIconValues)
        {
            Slot455ScatterType result;
            // Parsing ignores case, and any type that is neither a member name nor a numeric
            // string throws ArgumentException, discarding all entries converted so far.
            if (!Enum.TryParse<Slot455ScatterType>(sourceIconValue.Type, true, out result))
                throw new ArgumentException(string.Format("Invalid type: {0}", (object) sourceIconValue.Type));
            Slot455IconValueModel slot455IconValueModel = new Slot455IconValueModel()
            {
                ScatterType = result,
                Value = sourceIconValue.Value,
                Position = SlotHelpers.ConvertToPoint(sourceIconValue.Position)
            };
            // FormatedValue is set after construction because it needs the parsed ScatterType and
            // Value.
            slot455IconValueModel.FormatedValue = Slot455ValueTextHelper.GetValueText(slot455IconValueModel.ScatterType, slot455IconValueModel.Value, this._reSpinEndFlowConfig.MultiplierFormat);
            valueObject[slot455IconValueModel.Position] = slot455IconValueModel;
        }
        return valueObject;
    }
}
