/*
 * Derives the starting free-spin amount and starting multiplier. For each scatter type, it
 * subtracts the sum of the matching icon values from the total carried in the feature data.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model.Respins;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Providers.Respins
{
  public class Slot455FreeSpinsFeatureDataConverter
  {
    private const int InitialDefaultValue = 0;

    public Slot455FreeSpinsInitialValueModel Convert(Slot455FsFeatureDto dto, Dictionary<Point, Slot455IconValueModel> values)
    {
      return new Slot455FreeSpinsInitialValueModel
      {
        InitialMultiplier = GetInitialCount(Slot455ScatterType.Multiplier, dto, values),
        InitialFsAmount = GetInitialCount(Slot455ScatterType.FreeSpins, dto, values)
      };
    }

    private int GetInitialCount(Slot455ScatterType scatterType, Slot455FsFeatureDto dto, Dictionary<Point, Slot455IconValueModel> iconValues)
    {
      int dtoValue = scatterType == Slot455ScatterType.FreeSpins ? dto.FsAmount : dto.Multiplier;
      int? iconsValue = iconValues.Values?.Where(i => i.ScatterType == scatterType).Sum(i => i.Value);

      // The icon values for this scatter type are taken from the feature total. For example,
      // FsAmount 10 with free-spin icons worth 2 and 3 gives 5. With no matching icon the sum is
      // 0, so the total passes through unchanged.
      return dtoValue - iconsValue ?? 0;
    }
  }
}
