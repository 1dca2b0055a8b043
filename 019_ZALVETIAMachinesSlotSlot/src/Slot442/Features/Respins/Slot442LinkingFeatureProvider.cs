/*
 * Converts the server's linking-feature data, given as position strings, into a model of icon
 * indices for four groups: new and previous linked positions, and new and previous unlinked
 * positions. CreateModel passes each list through ConvertPositionToIconIndex. That method resolves
 * a position against the current view reels. When the resolved drawable index has an entry in the
 * sticky replacement table, it replaces the index with the replacement value added to the engine
 * index of that reel and line.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;

public class Slot442LinkingFeatureProvider
{
    private readonly IMultiReelEngineHelper            _reelEngineHelper;
    private readonly Slot442MainConfig                 _mainConfig;
    public Slot442LinkingFeatureProvider(IMultiReelEngineHelper reelEngineHelper, Slot442MainConfig mainConfig)
    {
        _reelEngineHelper = reelEngineHelper;
        _mainConfig       = mainConfig;
    }
    public Slot442LinkingFeatureModel CreateModel(
        Slot442LinkingFeatureDto linkingFeatureDto,
        List<List<int>>          viewReels)
    {
        return new Slot442LinkingFeatureModel
        {
            NewLinkedPositions       = ConvertPositionToIconIndex(linkingFeatureDto.NewLinkedPositions, viewReels),
            PreviousLinkedPositions  = ConvertPositionToIconIndex(linkingFeatureDto.PreviousLinkedPositions, viewReels),
            NewUnlinkedPositions     = ConvertPositionToIconIndex(linkingFeatureDto.NewUnlinkedPositions, viewReels),
            PreviousUnlinkedPositions = ConvertPositionToIconIndex(linkingFeatureDto.PreviousUnlinkedPositions, viewReels)
        };
    }
    private List<IconIndex> ConvertPositionToIconIndex(List<string> positions, List<List<int>> viewReels)
    {
        var result = new List<IconIndex>();
        // Output order matches input order, and an empty list gives an empty result.
        foreach (var position in positions)
        {
            var iconIndex = SlotHelpers.ConvertToIconIndex(position, viewReels);
            // The lookup key is the drawable index taken from the view reels. Positions with no
            // entry keep that index unchanged.
            if (_mainConfig.StickyConfig.StickyIconsReplacement.TryGetValue(iconIndex.DrawableIndex, out var newDrawableIndex))
            {
                // The replacement value is added to what GetEngineIndex returns for this reel and
                // line, so it acts as an offset from that cell's engine index and is not a final
                // index.
                iconIndex.DrawableIndex = _reelEngineHelper.GetEngineIndex(iconIndex.Reel, iconIndex.Line) + newDrawableIndex;
            }

            result.Add(iconIndex);
        }

        return result;
    }
}
