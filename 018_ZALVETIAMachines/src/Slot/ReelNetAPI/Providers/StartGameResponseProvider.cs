using System.Collections.Generic;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.ReelNetAPI.Providers
{
    /// <summary>
    /// Turns the server's start answer into the reels engine's: the bets, lines and pay table, the icons
    /// shown first, the last spin to restore, an unfinished bonus, and the player's level and status.
    /// </summary>
    public class StartGameResponseProvider : IStartGameProvider<Slots.Common.API.Model.Machine.StartGameResponse>
    {
        public virtual StartGameResponse ConvertObject(Slots.Common.API.Model.Machine.StartGameResponse obj)
        {
            var response = new StartGameResponse();
            Map(obj, response);
            return response;
        }

        public virtual void Map(Slots.Common.API.Model.Machine.StartGameResponse source, StartGameResponse target)
        {
            target.GameFeatures = (source.gameFeatures ?? new List<Slots.Common.API.Model.Machine.GameFeature>())
                .Select(SpinResponseProvider.ToModel).ToList();
            target.LinesCount = source.linesCount;
            target.Paytable = (source.payTable ?? new List<Slots.Common.API.Model.Machine.PaytableItem>())
                .ToDictionary(item => item.id, item => new PayTableItem(item.id, item.name, item.prizes));
            // The first reels stay row by row, as the server sends them (a machine's provider flips them to reels to
            // change them).
            // A MAAS start sends none: its field, the view of its last spin (row by row, as the server deals it), stands
            // for them.
            target.InitialReels = source.reelsToSpin ?? source.lastSpinResult?.viewReels;
            // They are the strips the reels spin on too, where the machine's config names none.
            target.SpinedReels = target.InitialReels;
            if (source.lastSpinResult != null)
            {
                target.SpinResponse = source.lastSpinResult.ToSpinResponse();
                // A start that tells no lines of its last spin (a MAAS start's) won none.
                target.SpinResponse.WinLines ??= new List<Line>();
                target.CurrentFreeSpins = source.lastSpinResult.freeSpins;
            }
            target.ViewReels = target.SpinResponse?.ViewReels;
            target.HasBonus = !source.bonusGameCompleted;
            target.BonusNumber = source.bonusLevel;
            target.UserLevelModel = source.userLevel;
            target.UserStatusModel = source.userStatus;
        }
    }
}
