/*
 * Turns frame data from the API response objects into frame models, both the per-bet frame lists
 * and the free-spin initial and update lists. Each frame's position is turned into a point and its
 * level copied. When a frame carries an upgrade, the upgrade is converted too. It is also flagged
 * by HasHigherUpgrades, which looks for another upgrade in the same list at the same position with
 * a higher level. Frames in the free-spin initial list get no upgrade data.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.Helpers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Frames;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Frames;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Providers.Frames;

public class Slot450FramesProvider : ISlot450FrameProvider
{
    /// <summary>
    /// Gives one output entry per input item, in input order. framesResponse and every item's
    /// FramesInfo must be non-null, because both are walked with foreach.
    /// </summary>
    public List<Slot450FramesByBetInfoModel> Convert(List<Slot450FramesByBetInfo> framesResponse)
    {
        var framesModel = new List<Slot450FramesByBetInfoModel>();

        foreach (var item in framesResponse)
        {
            var frame = new Slot450FramesByBetInfoModel()
            {
                Bet = item.Bet,
                FramesInfo = new List<Slot450FrameInfoModel>(),
            };

            foreach (var info in item.FramesInfo)
            {
                var frameInfo = new Slot450FrameInfoModel()
                {
                    Position = info.Position.ConvertToPoint(),
                    Level = info.Level
                };

                // The comparison list is this bet's own FramesInfo, so upgrades are never compared
                // across bets. Example: two upgrades at one position with levels 1 and 2 give true
                // for level 1 and false for level 2.
                frameInfo.Upgrades = info.Upgrades != null ? new()
                {
                    Position = info.Upgrades.Position.ConvertToPoint(),
                    Level = info.Upgrades.Level,
                    HasHigherUpgrades = HasHigherUpgrades(info.Upgrades, item.FramesInfo)
                } : null;

                frame.FramesInfo.Add(frameInfo);
            }

            framesModel.Add(frame);
        }

        return framesModel;
    }

    public Slot450FramesFreeSpinsModel ConvertFreeSpins(Slot450FreeSpinsFrames freeSpinsFramesResponse)
    {
        var freeSpinsModel = new Slot450FramesFreeSpinsModel();

        // A null response, Initial or FramesInfo leaves FramesInitial unassigned rather than
        // empty.
        if (freeSpinsFramesResponse?.Initial?.FramesInfo != null)
        {
            freeSpinsModel.FramesInitial = new List<Slot450FrameInfoModel>();

            foreach (var info in freeSpinsFramesResponse.Initial.FramesInfo)
            {
                // Only position and level are copied for the initial list, so its frames never
                // carry Upgrades.
                var frameInfo = new Slot450FrameInfoModel()
                {
                    Position = info.Position.ConvertToPoint(),
                    Level = info.Level
                };

                freeSpinsModel.FramesInitial.Add(frameInfo);
            }
        }

        if (freeSpinsFramesResponse?.Update?.FramesInfo != null)
        {
            freeSpinsModel.FramesUpdate = new List<Slot450FrameInfoModel>();

            foreach (var info in freeSpinsFramesResponse.Update.FramesInfo)
            {
                var frameInfo = new Slot450FrameInfoModel()
                {
                    Position = info.Position.ConvertToPoint(),
                    Level = info.Level
                };

                // Here the upgrade is compared only against the Update list, not the Initial one.
                frameInfo.Upgrades = info.Upgrades != null ? new()
                {
                    Position = info.Upgrades.Position.ConvertToPoint(),
                    Level = info.Upgrades.Level,
                    HasHigherUpgrades = HasHigherUpgrades(info.Upgrades, freeSpinsFramesResponse.Update.FramesInfo)
                } : null;

                freeSpinsModel.FramesUpdate.Add(frameInfo);
            }
        }

        return freeSpinsModel;
    }

    private bool HasHigherUpgrades(Slot450FrameUpgrade currentUpgrade, List<Slot450FrameInfo> frames)
    {
        // Frames without Upgrades never match, because the lifted > gives false when the left side
        // is null. The current upgrade never counts against itself, because its level is not
        // greater than itself.
        return frames.Any(x => x.Upgrades?.Position == currentUpgrade.Position && x.Upgrades?.Level > currentUpgrade.Level);
    }
}
