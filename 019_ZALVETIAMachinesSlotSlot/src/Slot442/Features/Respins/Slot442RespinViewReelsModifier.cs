/*
 * A view-reels modifier that rewrites cells in place. Each cell whose icon id is a key in the
 * injected table becomes that key's value added to the engine index for the cell's reel and line.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Components.MultiEngineHelper;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.IconEnumerator;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;

public class Slot442RespinViewReelsModifier : IViewReelsModifier
{
    /// <summary>
    /// Keys are icon ids as they appear in the view reels, and values are offsets added to the
    /// cell's engine index. The dictionary is held by reference, so later changes made by its owner
    /// affect Modify.
    /// </summary>
    private readonly Dictionary<int, int> _replacedIcon;
    private readonly IMultiReelEngineHelper _reelEngineHelper;
    public Slot442RespinViewReelsModifier(Dictionary<int, int> replacedIcon, IMultiReelEngineHelper reelEngineHelper)
    {
        _replacedIcon = replacedIcon;
        _reelEngineHelper = reelEngineHelper;
    }

    public void Modify(List<List<int>> viewReels)
    {
        viewReels.For((reels, reel, line) =>
        {
            var item = reels[reel][line];
            if (_replacedIcon.TryGetValue(item, out var replacedItem))
            {
                reels[reel][line] = _reelEngineHelper.GetEngineIndex(reel, line) + replacedItem;
            }
        });
    }
}
