using System;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.Config.NRE;
using Evtero;

namespace ZALVETIA.Machines.Shared.Slot.AwardZone
{
    /// <summary>
    /// A game mode's award zone by its config: a random zone takes one of the allowed sizes and a place where the
    /// whole square fits on the board (its line and reel each from 0 to the board's side less the size).
    /// </summary>
    public abstract class AwardZoneDetectorBase : IAwardZoneDetector
    {
        private static readonly Random Random = new Random();

        protected AwardZoneDetectorBase(IAwardZoneConfig config, SpinType spinType)
        {
            Config = config;
            SpinType = spinType;
        }

        protected IAwardZoneConfig Config { get; }

        public SpinType SpinType { get; }

        public virtual AwardZoneModel GetRandomAwardZone()
        {
            var size = Config.AllowedSizes[Random.Next(Config.AllowedSizes.Count)];
            var places = Math.Max(Config.BoardSize - size + 1, 1);
            return new AwardZoneModel
            {
                Location = new Point(Random.Next(places), Random.Next(places)),
                Size = size
            };
        }

        public abstract AwardZoneModel GetBeginFeatureAwardZone();
    }
}
