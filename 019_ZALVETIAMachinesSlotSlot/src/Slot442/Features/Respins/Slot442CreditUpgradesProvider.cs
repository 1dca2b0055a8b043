/*
 * Builds the client model for credit upgrade checkpoints from the server DTO. Each checkpoint's
 * position is converted to a point, and its upgrades become icon value models through
 * Slot442IconValuesProvider, using the same view reels. A checkpoint is flagged as a plus upgrade
 * when the icon in the view reels at that point is one of the configured respin plus icons.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot442.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Respins;

public class Slot442CreditUpgradesProvider
{
    private readonly Slot442IconValuesProvider _iconValuesProvider;
    private readonly Slot442MainConfig _mainConfig;

    public Slot442CreditUpgradesProvider(Slot442IconValuesProvider iconValuesProvider, Slot442MainConfig mainConfig)
    {
        _iconValuesProvider = iconValuesProvider;
        _mainConfig = mainConfig;
    }

    public Slot442CreditUpgradesModel CreateModel(Slot442CreditUpgradesDto creditUpgrades, List<List<int>> viewReels)
    {
        var model = new Slot442CreditUpgradesModel
        {
            CreditUpgradeCheckpoints = new List<Slot442CreditUpgradeCheckpointModel>(),
        };
        
        foreach (var checkpoint in creditUpgrades.CreditUpgradeCheckpoints)
        {
            var position = checkpoint.CreditUpgradePosition.ConvertToPoint();
            var checkpointModel = new Slot442CreditUpgradeCheckpointModel
            {
                CreditUpgradePosition = position,
                Upgrades = _iconValuesProvider.CreateModel(checkpoint.Upgrades, viewReels),
                IsPlusUpgrade = _mainConfig.Icons.RespinPlusIcons.Any(x => x == viewReels[position.X][position.Y]),
            };
            model.CreditUpgradeCheckpoints.Add(checkpointModel);
        }

        return model;
    }
}
