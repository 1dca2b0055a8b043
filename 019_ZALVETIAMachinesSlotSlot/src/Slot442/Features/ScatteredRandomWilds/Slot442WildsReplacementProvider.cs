/*
 * Converts the server list of wild positions into a view reels replacement model, with one entry
 * per position using the first configured wild icon. Each position string is split on underscores,
 * and its second and third parts are read as reel and line.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot355.Model;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.RandomFeatures;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.ScatteredRandomWilds;

public class Slot442WildsReplacementProvider : IProvider<Slot442WildsReplacementDto, Slot355ViewReelsReplacementsModel>
{
    private readonly Slot442MainConfig _mainConfig;

    public Slot442WildsReplacementProvider(Slot442MainConfig mainConfig)
    {
        _mainConfig = mainConfig;
    }

    public Slot355ViewReelsReplacementsModel ConvertObject(Slot442WildsReplacementDto obj)
    {
        var target = new Slot355ViewReelsReplacementsModel(new List<IconIndex>());
        Map(obj, target);
        return target;
    }

    /// <summary>
    /// Map appends to target.Replacements without clearing it, so mapping into the same target
    /// twice adds each position twice. An empty source leaves the target unchanged.
    /// </summary>
    public void Map(Slot442WildsReplacementDto source, Slot355ViewReelsReplacementsModel target)
    {
        foreach (var wildPos in source.WildsPositions)
        {
            var split = wildPos.Split('_');
            var reel = int.Parse(split[1]);
            var line = int.Parse(split[2]);
            target.Replacements.Add(new IconIndex(reel, line, _mainConfig.Icons.WildIcons[0], true));
        }
    }
}
