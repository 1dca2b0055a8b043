/*
 * Converts server icon value DTOs into models tied to cells of the view reels. Each DTO position
 * is an underscore-separated string whose second and third parts are the reel and line. The icon
 * at that cell is read from viewReels. If the sticky config lists that icon for replacement, it
 * becomes the engine index of that cell plus the configured offset.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;

public class Slot442IconValuesProvider
{
    private readonly IMultiReelEngineHelper _reelEngineHelper;
    private readonly Slot442MainConfig _mainConfig;

    public Slot442IconValuesProvider(IMultiReelEngineHelper reelEngineHelper, Slot442MainConfig mainConfig)
    {
        _reelEngineHelper = reelEngineHelper;
        _mainConfig = mainConfig;
    }

    public List<Slot442IconValueModel> CreateModel(List<Slot442IconValueDto> iconValueDtosDto, List<List<int>> viewReels)
    {
        var iconValues = new List<Slot442IconValueModel>();
        foreach (var iconValue in iconValueDtosDto)
        {
            // Only parts 1 and 2 are used. A position with fewer than three parts, or with
            // non-numeric parts, throws here.
            var iconPosition = iconValue.Position.Split('_');
            var reel = int.Parse(iconPosition[1]);
            var line = int.Parse(iconPosition[2]);
            var iconId = viewReels[reel][line];
            if (_mainConfig.StickyConfig.StickyIconsReplacement.TryGetValue(iconId, out var replacement))
            {
                iconId = _reelEngineHelper.GetEngineIndex(reel, line) + replacement;
            }
            
            var value = new Slot442IconValueModel
            {
                Value = iconValue.Value,
                IconIndex = new IconIndex(reel, line, iconId, true),
            };
            
            iconValues.Add(value);
        }
        
        return iconValues;
    }
}
