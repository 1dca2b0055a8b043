using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Slot.SlotCommon.Slot125.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot162
{
    /// <summary>
    /// Slot 162's custom configuration as its bonus wheels and jackpot tooltip read it (times in milliseconds): each
    /// value under its own name, an absent one 0; its jackpot panel's shift and counting step as 125's.
    /// </summary>
    public class Slot162CustomConfig : Slot125JackpotConfig
    {
        public int Wheel1SectorsCount { get; private set; }

        public int Wheel2SectorsCount { get; private set; }

        public float AccelerationDuration { get; private set; }

        public int StartDuration { get; private set; }

        /// <summary>The wheels' top speed, turns a second.</summary>
        public float MaxVelocity { get; private set; }

        public int RotationDuration { get; private set; }

        public int SpinStoppingDelay { get; private set; }

        /// <summary>Whole turns a wheel makes at least while it brakes.</summary>
        public float MinBreakingTurnoverCount { get; private set; }

        /// <summary>The multiplier from which the second wheel plays its jackpot animation.</summary>
        public int MinSecondWheelJPAnimationMultipier { get; private set; }

        public float BonusGameWinCountingTime { get; private set; }

        public int TooltipHideTime { get; private set; }

        public override void Load(JObject json)
        {
            base.Load(json);
            Wheel1SectorsCount = json.Value<int?>(nameof(Wheel1SectorsCount)) ?? 0;
            Wheel2SectorsCount = json.Value<int?>(nameof(Wheel2SectorsCount)) ?? 0;
            AccelerationDuration = json.Value<float?>(nameof(AccelerationDuration)) ?? 0f;
            StartDuration = json.Value<int?>(nameof(StartDuration)) ?? 0;
            MaxVelocity = json.Value<float?>(nameof(MaxVelocity)) ?? 0f;
            RotationDuration = json.Value<int?>(nameof(RotationDuration)) ?? 0;
            SpinStoppingDelay = json.Value<int?>(nameof(SpinStoppingDelay)) ?? 0;
            MinBreakingTurnoverCount = json.Value<float?>(nameof(MinBreakingTurnoverCount)) ?? 0f;
            MinSecondWheelJPAnimationMultipier = json.Value<int?>(nameof(MinSecondWheelJPAnimationMultipier)) ?? 0;
            BonusGameWinCountingTime = json.Value<float?>(nameof(BonusGameWinCountingTime)) ?? 0f;
            TooltipHideTime = json.Value<int?>(nameof(TooltipHideTime)) ?? 0;
        }
    }
}
