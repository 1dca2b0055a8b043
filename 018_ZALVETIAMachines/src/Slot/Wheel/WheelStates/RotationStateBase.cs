namespace ZALVETIA.Machines.Slot.Wheel.WheelStates
{
    using System;

    /// <summary>
    /// A spin's phase as its builder sets it up: its place in the spin, its direction, duration (milliseconds),
    /// speed and easing (the share of its way done at each share of its time, identity unless set).
    /// </summary>
    public abstract class RotationStateBase : IWheelState
    {
        public int Index { get; private set; }

        public WheelDirection Direction { get; private set; }

        public int Duration { get; private set; }

        public RotationSpeed RotationSpeed { get; private set; }

        public Func<float, float> Easing { get; private set; } = t => t;

        public bool IsCompleted { get; protected set; }

        public virtual float PlannedDistance => 0f;

        /// <summary>What the states after this one turn (degrees).</summary>
        protected float FollowingDistance { get; private set; }

        protected float Speed => RotationSpeed.DegreesPerMillisecond;

        public RotationStateBase WithIndex(int index)
        {
            Index = index;
            return this;
        }

        public RotationStateBase WithDirection(WheelDirection direction)
        {
            Direction = direction;
            return this;
        }

        public RotationStateBase WithDuration(int duration)
        {
            Duration = duration;
            return this;
        }

        public RotationStateBase WithRotationSpeed(RotationSpeed rotationSpeed)
        {
            RotationSpeed = rotationSpeed;
            return this;
        }

        public RotationStateBase WithEasing(Func<float, float> easing)
        {
            Easing = easing;
            return this;
        }

        public virtual void Enter(float followingDistance)
        {
            VerifyState();
            FollowingDistance = followingDistance;
            IsCompleted = false;
        }

        public virtual void PrepareAction(float currentAngle, IWheelSector stopSector)
        {
        }

        public abstract float Update(float deltaTime);

        public virtual void Complete()
        {
            IsCompleted = true;
        }

        /// <summary>What a speed change between rest and this state's speed turns in the duration (linear: half the full speed's way).</summary>
        protected float GetAccelerateDistance(int duration)
        {
            return Speed * duration / 2f;
        }

        protected virtual void VerifyState()
        {
            if (RotationSpeed == null)
            {
                ThrowIsNotAssigned(nameof(RotationSpeed));
            }
        }

        protected void ThrowIsNotAssigned(string name)
        {
            throw new InvalidOperationException($"{GetType().Name} (state {Index}): {name} is not assigned.");
        }
    }
}
