namespace ZALVETIA.Machines.Shared.Slot.Wheel.WheelStates.PreCalculations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Slot.Wheel;
    using ZALVETIA.Machines.Slot.Wheel.WheelStates;

    /// <summary>
    /// Aims the spin at its stop sector ahead of the given states: as it starts, the additional rotation (the slow
    /// anticipation) takes a random angle of the end rotation range, then it turns at its speed up to where the
    /// given states' ways bring the stop sector's middle under the pointer.
    /// </summary>
    public class RotationPreAdjustStateWithRandomAnticipation : RotationAdjustState
    {
        private static readonly Random Random = new Random();
        private readonly IReadOnlyList<IWheelStateAngleRotation> _calculatedStates;
        private AdditionalRotatingState _additionalRotationState;
        private int _minEndRotationAngle;
        private int _maxEndRotationAngle;

        public RotationPreAdjustStateWithRandomAnticipation(IReadOnlyList<IWheelStateAngleRotation> calculatedStates)
        {
            _calculatedStates = calculatedStates;
        }

        protected override float StopDistanceAngle =>
            _calculatedStates.Sum(s => s.RotationAngle) - WheelUtils.GetSign(Direction) * StopSector.Segment.MiddleAngle;

        public RotationPreAdjustStateWithRandomAnticipation WithRandonEndRotationAngleRange(int minAngle, int maxAngle)
        {
            _minEndRotationAngle = minAngle;
            _maxEndRotationAngle = maxAngle;
            return this;
        }

        public RotationPreAdjustStateWithRandomAnticipation WithAdditionalRotationState(AdditionalRotatingState additionalRotationState)
        {
            _additionalRotationState = additionalRotationState;
            return this;
        }

        public override void Enter(float followingDistance)
        {
            _additionalRotationState?.WithRotationAngle(Random.Next(_minEndRotationAngle, Math.Max(_minEndRotationAngle, _maxEndRotationAngle) + 1));
            base.Enter(followingDistance);
        }
    }
}
