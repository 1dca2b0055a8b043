/*
 * Reports which reel positions hold sticky icons. When a spin response exists, the positions come
 * from its new sticky icons. Before any spin response, every scatter icon in the start-game view
 * reels is found instead. Icon ids are read from the view reels indexed reel first, with the
 * start-game reels transposed into that layout.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot455.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot455.Model;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Features.Respins.StickyIcons;

public class Slot455StickyIconsProvider : ISlot455StickyIconsProvider
{
    private readonly Slot455IconsConfig _iconsConfig;
    private readonly IResponseProvider<Slot455MaasSpinModel> _spinResponseProvider;
    private readonly IResponseProvider<Slot455MaasStartGameModel> _startGameResponseProvider;

    public Slot455StickyIconsProvider(Slot455IconsConfig iconsConfig,
        IResponseProvider<Slot455MaasSpinModel> spinResponseProvider,
        IResponseProvider<Slot455MaasStartGameModel> startGameResponseProvider)
    {
        _iconsConfig = iconsConfig;
        _spinResponseProvider = spinResponseProvider;
        _startGameResponseProvider = startGameResponseProvider;
    }

    public IList<IconIndex> GetStickyIcons()
    {
        if (_spinResponseProvider.Current != null)
        {
            return GetStickyIconsAsIconIndexes();
        }

        return GetViewReelsModel().Find(_iconsConfig.ScatterIcons.ToList()).ToList();
    }

    public IconIndex GetStickyIcon(int reelIndex, int lineIndex)
    {
        return new IconIndex(reelIndex, lineIndex, GetViewReelsModel()[reelIndex][lineIndex]);
    }

    public IEnumerable<Point> GetNewStickyIcons()
    {
        // A missing new-sticky object or positions list gives an empty list instead of null.
        return _spinResponseProvider.Current.NewStickyIcons?.Positions
            ?.Select(x => new Point(x.X, x.Y)).ToList() ?? new List<Point>();
    }

    private List<List<int>> GetViewReelsModel()
    {
        if (_spinResponseProvider.Current == null)
        {
            // The reels are transposed so that the [reelIndex][lineIndex] indexing in
            // GetStickyIcon works as it does for spin reels.
            return _startGameResponseProvider.Current.ViewReels.Transpose();
        }

        return _spinResponseProvider.Current.ViewReels;
    }

    private IList<IconIndex> GetStickyIconsAsIconIndexes()
    {
        // Each point's X is used as the reel index and its Y as the line index.
        return GetNewStickyIcons().Select(x => GetStickyIcon(x.X, x.Y)).ToList();
    }
}
