/*
 * Turns an overlay icon's landing, blow or numbered state into an interval action by posting the
 * convention's state name to the icon's state machine and waiting on it. The three methods differ
 * only in which name they post.
 */
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot199.Controllers
{
    /// <summary>
    /// An overlay icon's animations, each its scene's state that the name convention gives, ended when the state ends.
    /// </summary>
    internal class Slot199IconsAnimationProvider
    {
        private readonly Slot199IconsAnimationNameConvention _nameConvention;

        public Slot199IconsAnimationProvider(Slot199IconsAnimationNameConvention nameConvention)
        {
            _nameConvention = nameConvention;
        }

        public AbstractIntervalAction GetLandingAction(GameComponent icon)
        {
            return icon.PostStateMachineEventAndWait(_nameConvention.LandingName);
        }

        public AbstractIntervalAction GetBlowAction(GameComponent icon)
        {
            return icon.PostStateMachineEventAndWait(_nameConvention.BlowName);
        }

        /// <summary>
        /// The state number goes straight into the convention's name, so state 3 posts "state_3"
        /// under the convention shown here.
        /// </summary>
        public AbstractIntervalAction GetStateAction(GameComponent icon, int state)
        {
            return icon.PostStateMachineEventAndWait(_nameConvention.GetStateName(state));
        }
    }
}
