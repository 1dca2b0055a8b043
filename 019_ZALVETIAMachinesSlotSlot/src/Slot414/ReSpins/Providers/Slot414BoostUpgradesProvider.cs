/*
 * Rebuilds the scat prize values from a boost upgrade payload, keeping only positions that are
 * upgrade keys and already exist in the target model. For each matched position, a side with an
 * upgrade entry takes that entry's InitialValue, and a side without one keeps its current prize.
 * The result is a new Slot367ScatValues; the target is not edited.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.ReSpin.Boost;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Enums;
using ZALVETIA.Machines.Slot.Slot.Slot367.Features.Respins;
using ZALVETIA.Machines.Slot.Slot.Slot367.Model;
using ZALVETIA.Machines.Slot.Slot.Slot367.Providers.Respins;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Providers
{
    public class Slot414BoostUpgradesProvider : Slot367BoostUpgradesProvider
    {
        public override Slot367ScatValues UpdateToInitialValues(Slot367IconBoostUpgradesDto sourceBoostUpgrades, Slot367ScatValues targetScatValuesModel)
        {
            var updatedScats = new List<Slot367ScatValue>();

            foreach (var key in sourceBoostUpgrades.IconUpgrades.Keys)
            {
                var searchPos = ConvertToPosition(key);
                
                // Matches on X and Y only. If several scat values share the position the first one
                // wins, and an upgrade key with no scat at that position is dropped from the
                // result.
                var scatValueModel = targetScatValuesModel.ScatIconsValues.FirstOrDefault(s => s.Position.X == searchPos.X && s.Position.Y == searchPos.Y);

                if (scatValueModel != null)
                {
                    var prizesBySide = new Dictionary<Slot367ScatPrizeSide, long>();
                    // A side with an upgrade entry overrides the current prize; for example, an
                    // upgrade InitialValue of 50 replaces a current left prize of 20.
                    if (sourceBoostUpgrades.IconUpgrades[key].TryGetValue(Left, out var leftUpgradeRes))
                    {
                        prizesBySide.Add(Slot367ScatPrizeSide.LeftPrize, leftUpgradeRes.InitialValue);
                    }
                    else
                    {
                        // A side with neither an upgrade nor a current prize is left out of the
                        // dictionary entirely.
                        if (scatValueModel.PrizesByScatSide.TryGetValue(Slot367ScatPrizeSide.LeftPrize, out var leftPrize))
                        {
                            prizesBySide.Add(Slot367ScatPrizeSide.LeftPrize, leftPrize);
                        }
                    }
                    
                    if (sourceBoostUpgrades.IconUpgrades[key].TryGetValue(Right, out var rightUpgradeRes))
                    {
                        prizesBySide.Add(Slot367ScatPrizeSide.RightPrize, rightUpgradeRes.InitialValue);
                    }
                    else
                    {
                        if (scatValueModel.PrizesByScatSide.TryGetValue(Slot367ScatPrizeSide.RightPrize, out var rightPrize))
                        {
                            prizesBySide.Add(Slot367ScatPrizeSide.RightPrize, rightPrize);
                        }
                    }
                    
                    updatedScats.Add(new Slot367ScatValue(prizesBySide, searchPos));
                }
            }

            // Scat values in the target whose positions are not upgrade keys are not carried over.
            return new Slot367ScatValues(updatedScats);
        }
    }
}
