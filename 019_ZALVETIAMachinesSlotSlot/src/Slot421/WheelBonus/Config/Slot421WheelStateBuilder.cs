/*
 * Builds the ordered list of rotation states for the Slot421 wheel bonus, each one indexed by its
 * position. The wheel eases up to idle speed and spins indefinitely at idle. It then accelerates
 * to tick speed, rotates at that speed, and enters a pre-adjust state that picks a random end
 * angle between MinAngle and MaxAngle. Four linear slowdowns follow, taking the wheel from tick
 * speed through three stopping speeds to anticipation speed. The last states turn it by MinAngle,
 * adjust it to rest, and run a calculated accelerate. The pre-adjust state receives the later
 * angle-rotating states so it can work with their rotation.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates;
using ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates.PreCalculations;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Rotation;
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.WheelStates;
using ZALVETIA.Machines.Slot.Wheel.WheelStates.Builder;
using static Evtero.Utils.Tweeners;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config
{
    public class Slot421WheelStateBuilder : DefaultWheelStateBuilder<Slot421WheelConfig>
    {
        /// <summary>
        /// This field is reassigned on every Build call, so it always points at the idle state of
        /// the most recently built list.
        /// </summary>
        public InfinityRotationState IdleState;
        public override IReadOnlyList<IWheelState> Build(Slot421WheelConfig config)
        {
            var idleSpeed = new RotationSpeed(config.IdleRotationsPerSecond);
            // One turn's time at idle speed, 1000 divided by rotations per second and truncated.
            // For example, 0.75 gives 1333.
            var idleRotationDuration = (int)(1000 / config.IdleRotationsPerSecond);
            var tickSpeed = new RotationSpeed(config.RotationsPerSecond);
            var stopSpeed1 = new RotationSpeed(config.StoppingPhase1PerSecond);
            var stopSpeed2 = new RotationSpeed(config.StoppingPhase2PerSecond);
            var stopSpeed3 = new RotationSpeed(config.StoppingPhase3PerSecond);
            var stopSpeed4 = new RotationSpeed(config.AnticipationPerSecond);

            // Index 0 eases in from rest to idle speed with a cubic curve over
            // PreIdleAccelerateDuration.
            var state1 = new AccelerateState().WithIndex(0).WithDirection(config.Direction).WithDuration(config.PreIdleAccelerateDuration)
                .WithRotationSpeed(idleSpeed).WithEasing(t => Cubic.EaseIn(t, 0, 1));
            var state2 = new InfinityRotationState().WithIndex(1).WithDirection(config.Direction).WithDuration(idleRotationDuration).WithRotationSpeed(idleSpeed);
            // Starts at idle speed and reaches tick speed over AccelerateDuration, so the speed
            // does not jump when the wheel leaves idle.
            var state3 = new ChangeSpeedRotationState().WithTargetSpeed(tickSpeed).WithRotationSpeed(idleSpeed)
                .WithIndex(2).WithDirection(config.Direction).WithDuration(config.AccelerateDuration).WithEasing(t => Cubic.EaseIn(t, 0, 1));
            var state4 = new RotationState().WithIndex(3).WithDirection(config.Direction).WithDuration(config.RotationDuration).WithRotationSpeed(tickSpeed);
            // Each slowdown starts at the previous phase's target speed: tick to stop 1, stop 1 to
            // stop 2, stop 2 to stop 3, and stop 3 to anticipation. The speed therefore stays
            // continuous across indices 5 to 8.
            var state6 = new ChangeSpeedLinearRotationWithCalculationState()
                .WithTargetSpeed(stopSpeed1).WithRotationSpeed(tickSpeed)
                .WithIndex(5).WithDirection(config.Direction).WithDuration(config.DecelerateDuration).WithEasing(t => Linear.LinearOnUnitInterval(t));
            var state7 = new ChangeSpeedLinearRotationWithCalculationState()
                .WithTargetSpeed(stopSpeed2).WithRotationSpeed(stopSpeed1)
                .WithIndex(6).WithDirection(config.Direction).WithDuration(config.Stopping1To2Duration).WithEasing(t => Linear.LinearOnUnitInterval(t));
            var state8 = new ChangeSpeedLinearRotationWithCalculationState()
                .WithTargetSpeed(stopSpeed3).WithRotationSpeed(stopSpeed2)
                .WithIndex(7).WithDirection(config.Direction).WithDuration(config.Stopping2To3Duration).WithEasing(t => Linear.LinearOnUnitInterval(t));
            var state12 = new ChangeSpeedLinearRotationWithCalculationState()
                .WithTargetSpeed(stopSpeed4).WithRotationSpeed(stopSpeed3)
                .WithIndex(8).WithDirection(config.Direction).WithDuration(config.Stopping3ToAnticipationDuration).WithEasing(t => Linear.LinearOnUnitInterval(t));
            // Index 9 turns the wheel a further MinAngle at anticipation speed.
            var state10 = new AdditionalRotatingState().WithRotationAngle(config.MinAngle)
                .WithIndex(9).WithDirection(config.Direction).WithRotationSpeed(stopSpeed4);
            // Index 10 brings the wheel to rest over StopDuration with a stop distance of 1,
            // starting from anticipation speed.
            var state11 = new Slot421RelativeRotationAdjustState()
                .WithDecelerateDuration(config.StopDuration).WithStopDistance(1)
                .WithIndex(10).WithDirection(config.Direction).WithRotationSpeed(stopSpeed4);
            var state13 = new CalculatedAccelerateState().WithIndex(11)
                .WithDirection(config.Direction)
                .WithDuration(config.StopDuration)
                .WithRotationSpeed(stopSpeed4)
                .WithEasing(t => Linear.LinearOnUnitInterval(t));

            // Each cast matches the variable's own type, so every entry is non-null. state10 is
            // passed twice: once in this list and again as the additional rotation state.
            var state9 = new RotationPreAdjustStateWithRandomAnticipation(new List<IWheelStateAngleRotation>
                {
                    state6 as ChangeSpeedLinearRotationWithCalculationState,
                    state7 as ChangeSpeedLinearRotationWithCalculationState,
                    state8 as ChangeSpeedLinearRotationWithCalculationState,
                    state12 as ChangeSpeedLinearRotationWithCalculationState,
                    state10 as AdditionalRotatingState,
                    state13 as CalculatedAccelerateState
                })
                .WithRandonEndRotationAngleRange(config.MinAngle, config.MaxAngle)
                .WithAdditionalRotationState(state10 as AdditionalRotatingState)
                .WithRotationSpeed(tickSpeed)
                .WithIndex(4).WithDirection(config.Direction);

            IdleState = state2 as InfinityRotationState;

            // The list order matches the indices 0 to 11. That is why state9, which has index 4,
            // sits between state4 and state6.
            return new List<IWheelState>
            {
                state1,
                state2,
                state3,
                state4,
                state9,
                state6,
                state7,
                state8,
                state12,
                state10,
                state11,
                state13,
            };
        }
    }
}
