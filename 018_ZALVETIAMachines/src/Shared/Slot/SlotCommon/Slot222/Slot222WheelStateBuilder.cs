/*
 * Builds the Slot222 wheel's four rotation states in order: a cubic ease-in acceleration, steady
 * rotation for RotationDuration, a relative adjust that decelerates and stops, then a quad
 * ease-out acceleration. All four share the config's direction and one RotationSpeed built from
 * RotationsPerSecond. Each state's index equals its position in the list.
 */
namespace ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222
{
    using ZALVETIA.Machines.Slot.Wheel;
    using ZALVETIA.Machines.Slot.Wheel.WheelStates;
    using ZALVETIA.Machines.Slot.Wheel.WheelStates.Builder;
    using System.Collections.Generic;
    using Evtero.Utils;
    using static Evtero.Utils.Tweeners;

    public class Slot222WheelStateBuilder : DefaultWheelStateBuilder<Shared.Slot.Wheel.WheelConfig>
    {
        public override IReadOnlyList<IWheelState> Build(Shared.Slot.Wheel.WheelConfig config)
        {
            var wheelStates = new List<IWheelState>();
            // Created once and passed to all four states, so they all refer to the same speed
            // object.
            var rotationSpeed = new RotationSpeed(config.RotationsPerSecond);
            var state1 = new AccelerateState().WithDirection(config.Direction)
                                              .WithDuration(config.AccelerateDuration)
                                              .WithIndex(0)
                                              .WithEasing(t => Cubic.EaseIn(t, 0f, 1f))
                                              .WithRotationSpeed(rotationSpeed) as RotationStateBase;
            var state2 = new RotationState().WithDirection(config.Direction)
                                            .WithDuration(config.RotationDuration)
                                            .WithIndex(1)
                                            .WithRotationSpeed(rotationSpeed) as RotationStateBase;
            // Deceleration takes AccelerateDuration, so changing that value alters both the
            // speed-up and the slow-down; the stop distance is fixed at 1.0.
            var state3 = new RelativeRotationAdjustState().WithDecelerateDuration(config.AccelerateDuration)
                                                          .WithStopDistance(1.0f)
                                                          .WithRotationSpeed(rotationSpeed)
                                                          .WithIndex(2)
                                                          .WithDirection(config.Direction) as RotationStateBase;
            var state4 = new AccelerateState().WithDirection(config.Direction)
                                              .WithDuration(config.AccelerateDuration)
                                              .WithIndex(3)
                                              .WithEasing(t => Quad.EaseOut(t, 0f, 1f))
                                              .WithRotationSpeed(rotationSpeed) as RotationStateBase;
            // The add order matches the indexes 0 to 3 given above.
            wheelStates.Add(state1);
            wheelStates.Add(state2);
            wheelStates.Add(state3);
            wheelStates.Add(state4);

            return wheelStates;
        }
    }
}
