/*
 * Specialises the shared rotation controller, passing 0 as the base's fourth argument and
 * redefining how far a wheel travels while braking.
 */
using ZALVETIA.Machines.Minigame.Common;
using Evtero;

namespace ZALVETIA.Machines.Minigame.MiniGame162
{
    public class MiniGame162RotationController : RotationController
    {
        public MiniGame162RotationController(
            IRotateable sectorsObject,
            IRotateable blinkingSectorObject,
            int sectorsCount,
            IFramePulse pulser,
            float maxVelocity) : base(sectorsObject, blinkingSectorObject, sectorsCount, 0, pulser, maxVelocity) { }

        protected override float GetBreakingDistance(float desiredAngle, float minBreakingTurnoverCount)
        {
            // Remaining angle plus whole turns: target 90, current 30 and two turns give 60 + 720
            // = 780 degrees.
            return desiredAngle - _sectorsObject.Angle + minBreakingTurnoverCount * 360;
        }
    }
}
