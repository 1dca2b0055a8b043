namespace ZALVETIA.Machines.Slot.Wheel.WheelStates.Builder
{
    using System.Collections.Generic;
    using Evtero.Utils;

    /// <summary>
    /// A wheel's spin from its config: it speeds up (ease-in), turns at full speed, aims at the stop sector and slows
    /// down onto it (ease-out). Machines with their own phases override Build.
    /// </summary>
    public class DefaultWheelStateBuilder<T> where T : IWheelConfig
    {
        public virtual IReadOnlyList<IWheelState> Build(T config)
        {
            var rotationSpeed = new RotationSpeed(config.RotationsPerSecond);
            return new List<IWheelState>
            {
                new AccelerateState().WithIndex(0).WithDirection(config.Direction).WithDuration(config.AccelerateDuration)
                    .WithRotationSpeed(rotationSpeed).WithEasing(t => Tweeners.Cubic.EaseIn(t, 0f, 1f)),
                new RotationState().WithIndex(1).WithDirection(config.Direction).WithDuration(config.RotationDuration)
                    .WithRotationSpeed(rotationSpeed),
                new RotationAdjustState().WithStopDistance(config.StopDistance).WithIndex(2)
                    .WithDirection(config.Direction).WithRotationSpeed(rotationSpeed),
                new AccelerateState().WithIndex(3).WithDirection(config.Direction).WithDuration(config.DecelerateDuration)
                    .WithRotationSpeed(rotationSpeed).WithEasing(t => Tweeners.Quad.EaseOut(t, 0f, 1f)),
            };
        }
    }
}
