/*
 * Builds the Dragon Run board state from the current-state response: position, hit timer, step
 * timing, tiles, wheels, shield balance and the optional last hit result.
 */
using System;
using System.Collections.Generic;
using Slots.Common.API.Model.DragonRun.DTO;
using System.Linq;

namespace ZALVETIA.Common.UI.Model.DragonRun.Models
{
    public class DragonRunGameInfo
    {
        public int BoardId { get; set; }

        public int Position { get; set; }

        public DateTime TimeOfHit { get; set; }

        public int ExtraWheelsCount { get; set; }

        public TimeSpan TimePerStep { get; set; }

        public TimeSpan BaseTime { get; set; }

        public DragonRunShieldBalanceModel ShieldBalance { get; set; }

        public DragonRunHitModel HitModel { get; set; }

        public IEnumerable<DragonRunTileInfo> TilesInfo { get; set; }

        public IEnumerable<DragonRunWheelInfo> Wheels { get; set; }

        public DragonRunGameInfo(DragonRunCurrentStateResponse response)
        {
            BoardId = response.BoardId;
            Position = response.Position;
            // A non-zero TimeToHit, such as 30000, sets the hit time 30 seconds after
            // construction; only exactly 0 maps to DateTime.MinValue.
            TimeOfHit = response.TimeToHit != default(long)
                ? DateTime.UtcNow.AddMilliseconds(response.TimeToHit)
                : DateTime.MinValue;
            TimePerStep = TimeSpan.FromSeconds(response.SecPerStep);
            BaseTime = TimeSpan.FromSeconds(response.SecBaseTimer);
            // TilesInfo and Wheels are deferred LINQ queries over the response, so each
            // enumeration creates fresh info objects and edits made to them do not carry over to
            // the next pass.
            TilesInfo = from x in response.Tiles
                        select new DragonRunTileInfo(x);
            Wheels = from x in response.Wheels
                     select new DragonRunWheelInfo(x);

            ExtraWheelsCount = response.ExtraWheelsCount;
            // ShieldBalance is always built, so the response needs a shield balance; HitModel is
            // null when there was no hit result.
            ShieldBalance = new DragonRunShieldBalanceModel(response.ShieldBalance);
            HitModel = response.HitResult != null
                ? new DragonRunHitModel(response.HitResult)
                : null;
        }
    }
}
